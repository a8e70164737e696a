/*
 * Static helpers for a WPF application, built around one shared Core instance named Centrale: head
 * holds the device identity, firmware version and installed options, prog holds the editable
 * programming arrays, and temp holds the parsed system data. Lookup methods turn model ids, bit
 * masks and packed byte arrays into display strings and bundled images. The Get/Set name and
 * number helpers read and write fixed-width slots in the flat or two-dimensional byte arrays of
 * Centrale.prog, and the free-slot finders scan those arrays for the empty marker that each table
 * uses. setiMXEventStringWithEventCode combines the name getters into event text plus a family
 * number. The progress, message and log helpers run window work through the UI dispatcher and
 * append error lines to a file in the user's documents folder, optionally sending them through the
 * cloud manager that init creates; every helper reads the static fields at the moment it runs.
 */
using iMX;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Threading;
using System;

using RallaDex.Cls;
using ImxGate.FormsUtils;
using TorvaVo;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ImxGate.Cls;

/// <summary>
/// Holds process-wide state as static fields, so every window that calls these helpers shares one
/// Centrale, one CloudManager and one progress window. Nothing here takes a lock. Only the helpers
/// that call Dispatcher.Invoke move their work onto the UI thread; all others run on the caller's
/// thread and touch Centrale directly.
/// </summary>
public static class ClsApplication
{
    /// <summary>
    /// Result of setiMXEventStringWithEventCode: the readable text and one of the EVT_ family
    /// numbers. The family is 0 when the event code falls to the default branch, and 0 matches none
    /// of the EVT_ values.
    /// </summary>
    public struct EventParseStruct
    {
        public string eventString;
        public int EvtFamiliy;
    }
    /// <summary>
    /// Folder under the current user's Documents folder. SaveLogsFile creates it on first use and
    /// appends to the ErrorLogs file inside it.
    /// </summary>
    public static string ApplicationDocFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZENLELIX Safe Living", "Omnia");
    public static string ApplicationFile = "";
    public static bool EASY_MODE = false;
    public static int Theme = 0;  // 0=light, 1=dark
    public static bool LIVE_CHECK = true;
    public static bool CODE_REQUEST = true;
    /// <summary>
    /// Created by init and, if still null, by SaveLogsFile when a log line must also go to the
    /// cloud. Both paths attach the same two handlers, and both handlers are empty, so request
    /// errors and beta-program replies arrive but change nothing.
    /// </summary>
    public static ClsZENLELIXCloudManager? CloudManager;
    public static string? ProgrammingFilePath;
    public static byte[]? ProgrammingBuffer;
    /// <summary>
    /// The single progress window shared by ShowProgress, UpdateProgress and HideProgress. It is
    /// only read or written inside Dispatcher.Invoke, so all access happens on the UI thread; null
    /// means no progress window is open.
    /// </summary>
    public static FrmProgressMessage? frmProgress;
    /// <summary>
    /// The Core instance that every helper below reads at call time. init replaces it with a new
    /// instance, so data loaded into the previous one is dropped, and any reference to the old
    /// instance held elsewhere no longer matches this field.
    /// </summary>
    public static Core Centrale = new Core();
    public static bool SendProgrammingNoRestart = true;
    /// <summary>
    /// Members without an explicit value are numbered from 0 in declaration order. Inserting one
    /// before ZENLELIX_CLOUD renumbers the members that follow it. OFFLINE is pinned at 10.
    /// </summary>
    public enum EnumTipoConnessione { WIRED, RADIO_WLINK, TCP_IP, GPRS, ZENLELIX_CLOUD, OFFLINE = 10 };
    /// <summary>
    /// Device families returned by TipoCentrale. ALTRO is pinned at 255 so that it stays apart from
    /// the families numbered 0 to 3; TipoCentrale never returns XPANEL.
    /// </summary>
    public enum EnumTipoDevice { XPANEL, IMX, INFINITE, GATE, ALTRO = 255 };
    /// <summary>
    /// Comandi alla centrale inviati per nome dal test firmware; i codici sono quelli che
    /// iMX.Core riconosce per le stesse richieste.
    /// </summary>
    public enum EnumComandiCentrale : byte { CTR_RS485_DATA_READ = 0x34, CTR_RS485_1_256_LOCAL_READ = 0x3C, CTR_RS485_SIREN_READ = 0x3D, CTR_FWDEVICE_REQUEST = 0x40, CTR_FILE_DESTINATION = 0x41, CTR_UPG_PERIPH_FIRMWARE = 0x42 };
    /// <summary>
    /// Tipo di una sirena WLINK in PrgWlinkSireneTipo: 0 è lo slot libero, come NON_REGISTRATO.
    /// </summary>
    public enum EnumWlinkTipi : byte { DISABILITATO = 0 };
    /// <summary>
    /// 26 labels, each a letter followed by a separator, one per index from 0 to 25. WlinkCodes
    /// below holds the same number of entries, so a shared index stays inside both arrays.
    /// </summary>
    public static string[] WlinkLetter = new string[26] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };

    public static ushort[] WlinkCodes = { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644,
                                         19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056,
                                         51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391,
                                         55473, 23976
                                       };

    /// <summary>
    /// Access-level masks that ResetProgrammingToEasyMode writes into PrgCodiceLivelloAccesso,
    /// OR-ed with the code-type bit it keeps from the old value. They use only the low 14 bits, so
    /// they never overlap the type bits at 0x20000000 and above.
    /// </summary>
    public const uint FlagsUtenteBasic = 0x0000_0003;   // Ins + Dis
    public const uint FlagsUtenteStandard = 0x0000_00BB;   // Ins + Dis + Escl + Resetcas - Tacitazione
    public const uint FlagsUtenteTecnico = 0x0000_0FF8;   // Ins + Dis + Escl + Resetcas + Presenza + Autoins + Hold + Rittardo + Scontent + Sirene
    public const uint FlagsUtenteInstallatore = 0x0000_2FFF;   // Ins + Dis + Escl + Resetcas + Presenza + Autoins + Hold + Rittardo + Scontent + Sirene + Perarm
    /// <summary>
    /// Holds the same value as FlagsUtenteInstallatore, so a code given either level gets identical
    /// bits. ResetProgrammingToEasyMode uses this one for codes that have bit 0x04 set.
    /// </summary>
    public const uint FlagsUtenteMaster = 0x0000_2FFF;   // Ins + Dis + Escl + Resetcas + Presenza + Autoins + Hold + Rittardo + Scontent + Sirene + Perarm + Prg

    //EVENT FAMILIES
    public static int EVT_ALARM = 1;
    /// <summary>
    /// Together with EVT_ALARM above, these family numbers 1 to 8 are what
    /// setiMXEventStringWithEventCode stores in EvtFamiliy. They are mutable static ints rather
    /// than constants, so reassigning one changes the classification of every later event.
    /// </summary>
    public static int EVT_SYSTEM_STATE = 2;
    public static int EVT_PROGRAMMING = 3;
    public static int EVT_TECHNICALS = 4;
    public static int EVT_VARIOUS = 5;
    public static int EVT_DEBUG = 6;
    public static int EVT_DETECTOR = 7;
    public static int EVT_USER = 8;

    /// <summary>
    /// One email contact record: a 64-byte address buffer, a six-bit event mask and a zero-based
    /// index, with read-only properties that format them for display.
    /// </summary>
    public class ClsEmailContacts
    {
        public int Indice { get; set; }
        public byte[] Indirizzo { get; set; }
        public byte Eventi { get; set; }
        public string IndirizzoEmail
        {
            get
            {
                // Nulls are removed only after Trim, and Trim does not treat '\0' as white space.
                // If the converted text still ends in nulls, spaces placed before those nulls
                // survive: 'a@b ' followed by nulls comes back as 'a@b ' with its trailing space.
                return Utils.BytesToString(Indirizzo).Trim().Replace("\0", "");
            }
        }
        public string EventiEmail
        {
            get
            {
                // Builds a six-character view with one position per bit from 0x01 to 0x20. A set
                // bit shows its letter A to F and a clear bit shows '-'. Example: Eventi 0x05
                // gives 'A-C---'. Bits 0x40 and 0x80 are not shown.
                string Stringa = "";
                if ((Eventi & 0x01) != 0)
                    Stringa += "A";
                else
                    Stringa += "-";
                if ((Eventi & 0x02) != 0)
                    Stringa += "B";
                else
                    Stringa += "-";
                if ((Eventi & 0x04) != 0)
                    Stringa += "C";
                else
                    Stringa += "-";
                if ((Eventi & 0x08) != 0)
                    Stringa += "D";
                else
                    Stringa += "-";
                if ((Eventi & 0x10) != 0)
                    Stringa += "E";
                else
                    Stringa += "-";
                if ((Eventi & 0x20) != 0)
                    Stringa += "F";
                else
                    Stringa += "-";
                return Stringa;
            }
        }
        public int NumeroContatto
        {
            get
            {
                // Indice is zero-based and the displayed number adds one, so index 0 is shown as
                // contact 1.
                return Indice + 1;
            }
        }
        public ClsEmailContacts()
        {
            // The address buffer is fixed at 64 bytes. A new contact starts with no event bits
            // selected.
            Indirizzo = new byte[64];
            Eventi = 0;
        }
    }
    /// <summary>
    /// One event-reporting destination: a server name buffer, a port, a protocol selector, a
    /// six-byte id, an event mask and flags, with string properties for display in a grid.
    /// </summary>
    public class ClsContactId
    {
        public int Index { get; set; }
        public byte[] LancomServer { get; set; }
        public ushort Porta { get; set; }
        public byte Protocol { get; set; }
        public byte[] IdContact { get; set; }
        public uint Events { get; set; }
        public uint Flags { get; set; }

        public string StringServer
        {
            get
            {
                // Unlike IndirizzoEmail, the server text is returned exactly as the helper
                // converts it, with no trimming and no removal of nulls.
                return Utils.BytesToString(LancomServer);
            }
        }
        public string StringPorta
        {
            get
            {
                return System.Convert.ToString(Porta);
            }
        }
        public string StringEvents
        {
            get
            {
                // Only bits 0x0001 to 0x0020 are shown, although Events is 32 bits wide, so any
                // higher bits are ignored. Example: Events 0x21 gives 'A----F'.
                string Stringa = "";
                if ((Events & 0x0001) != 0)
                    Stringa += "A";
                else
                    Stringa += "-";
                if ((Events & 0x0002) != 0)
                    Stringa += "B";
                else
                    Stringa += "-";
                if ((Events & 0x0004) != 0)
                    Stringa += "C";
                else
                    Stringa += "-";
                if ((Events & 0x0008) != 0)
                    Stringa += "D";
                else
                    Stringa += "-";
                if ((Events & 0x0010) != 0)
                    Stringa += "E";
                else
                    Stringa += "-";
                if ((Events & 0x0020) != 0)
                    Stringa += "F";
                else
                    Stringa += "-";
                return Stringa;
            }
        }
        public string StringProtocol
        {
            get
            {
                // Only 0 selects the first label. Any other protocol byte, not only 1, reads as
                // plain TCP-IP.
                if (Protocol == 0)
                    return "Contact ID TCP-IP";
                else
                    return "TCP-IP";
            }
        }
        public string StringId
        {
            get
            {
                return Utils.BytesToString(IdContact);
            }
        }
        public ClsContactId()
        {
            // The buffers are allocated at fixed sizes, 64 bytes for the server and 6 for the id.
            // Port, protocol, events and flags start at 0.
            LancomServer = new byte[64];
            IdContact = new byte[6];
        }
    }
    /// <summary>
    /// Connection parameters for the session. The default instance has TipoConnessione set to
    /// WIRED, the first enum member, and Set set to false.
    /// </summary>
    public struct StructTipoConnessione
    {
        public EnumTipoConnessione TipoConnessione;
        public string? CodiceUtente;
        public ushort IdSistemaWlink;
        public ushort IdDispositivoWlink;
        public string? Hostname;
        public ushort Port;
        public string? UID;
        public string? UIDPassword;
        public ushort GprsPort;
        public string? GprsHostname;
        public bool Set;
        public bool UsbPodOldVersionMode;
    }
    /// <summary>
    /// Shared connection settings. Because a static field is a variable, members can be written in
    /// place, for example ClsApplication.TipoConnessione.Port = value. A copy taken into a local is
    /// detached, and edits made to that copy do not reach this field.
    /// </summary>
    public static StructTipoConnessione TipoConnessione = new StructTipoConnessione();


    /// <summary>
    /// Model ids as stored in byte fields such as head.IdDispositivo and head.TipoSirene. Every
    /// value fits in a byte, the largest being 251. The numbers are not contiguous, so casting an
    /// arbitrary byte can produce a value with no named member; ToString prints such a value as its
    /// number.
    /// </summary>
    public enum enumPeriferiche
    {
        NON_REGISTRATO = 0,
        SOLO_LITE = 1,
        IMX = 2,
        TWINGUARD = 3,
        WLINK_EXTENDER = 4,
        MISTRAL_WLINK = 5,
        MISTRAL_WLINK_DT = 6,
        GHIBLI_WLINK = 7,
        GHIBLI_WLINK_DT = 8,
        ORION_WLINK = 9,
        ORION_WLINK_DT = 10,
        CRYPTO_TWIN_WLINK = 11,
        SIRIO_WLINK = 12,
        EVO_WLINK = 13,
        USBPOD = 14,
        MISTRAL = 15,
        GHIBLI = 16,
        VISION_WLINK = 17,
        VEGA = 18,
        VEGA_DUAL_WLINK = 19,
        MISTRAL_WLINK_PIR_AMK = 20,
        MISTRAL_WLINK_DT_AMK = 21,
        GHIBLI_WLINK_PIR_AMK = 22,
        GHIBLI_WLINK_DT_AMK = 23,
        UNIGUARD = 24,
        WLINK_ADAPTER = 25,
        ORION = 26,
        FULLDOOR = 27,
        MISTRAL_AMK = 28,
        MISTRAL_E = 29,
        GHIBLI_E = 30,
        MISTRAL_EDAC = 31,
        GHIBLI_EDAC = 32,
        WLINK_BRIDGE = 33,
        WLINK_RXM = 34,
        IMX_LITE = 35,
        VOX_WLINK = 36,
        SIRIO_DAC = 37,
        SENTINEL_WLINK = 38,
        APE_WLINK = 39,
        SENTINEL_DAC = 40,
        VEGA_RS = 41,
        APE_WLINK_PROXY = 42,
        MINIDOOR = 43,
        SIRIO = 44,
        SENTINEL = 45,
        IPLUS = 46,
        IPLUS_POWER = 47,
        SENSE = 48,
        INFOCEL_PLUS = 49,
        INFINITE_CP24 = 50,
        INFOCEL_PLUS_INFINITE = 51,
        OBSERVER_WLINK = 52,
        OBSERVER_DUAL_WLINK = 53,
        IPLUS_BOX = 54,
        ICONNECT = 55,
        MISTRAL_RS = 56,
        MISTRAL_RS_AMK = 57,
        SIRIO_RS = 58,
        SENTINEL_RS = 59,
        IMX_PRO = 60,
        NEMO_WLINK = 61,
        STARLIGHT = 62,
        INFINITE_CP3000 = 63,
        IPLUS_LAN = 64,
        GHIBLI_RS = 65,
        IMX_M = 66,
        IMX_LITE_PLUS = 67,
        IMX_LITE_PLUS_DISPLAY = 68,
        WIFI_BRIDGE = 69,
        IPLUS_BOX_DIN = 70,
        IPLUS_HID = 71,
        LANBUS = 72,
        MULTISENSOR = 73,
        REM_2M = 74,
        REM_2M_WLINK = 75,
        REM_1L = 76,
        ACCESS = 77,
        ACCESS_CODE = 78,
        OBSERVER = 79,
        OBSERVER_AMK = 80,
        IPLUS_OUT_DIN = 81,
        REM_6R = 82,
        IPLUS_OUT = 83,
        INFINITE_CP128 = 84,
        CLIMASET = 85,
        REM_6R_WLINK = 86,
        MULTISENSOR_HPA = 87,
        STARLIGHT_XL = 88,
        SENTINEL_IRS = 89,
        SENTINEL_I_WLINK = 90,
        SENTINEL_I = 91,
        VEGA_WLINK = 92,
        DSOUND = 93,
        INNOVA_OUTDOOR_RS_WA = 94,
        INNOVA_OUTDOOR_RS_ST = 95,
        INNOVA_OUTDOOR_RS_OWA = 96,
        INNOVA_OUTDOOR_RS_OST = 97,
        INNOVA_OUTDOOR_WA = 98,
        INNOVA_OUTDOOR_ST = 99,
        OBSERVER_DUAL_WLINK_AMK = 100,
        MICRODOOR = 101,
        RSBLOCK = 102,
        EVO_DRS = 103,
        INFRACOM = 104,
        HOSPI = 105,
        IPLUS_OCR_DIN = 106,
        IMX_PRO_MS = 107,
        INNOVA = 108,
        INNOVA_RS = 109,
        INNOVA_HID = 110,
        INNOVA_RS_HID = 111,
        BORA = 112,
        BORA_RS = 113,
        FLY = 114,
        FLY_RS = 115,
        BORA_WLINK = 116,
        //MISTRAL_DRS è orfano
        MISTRAL_DRS = 119,
        GATE_X1 = 121,
        MICRODOOR_SX = 122,
        GATE_X2 = 123,
        FLY_WLINK = 124,
        BEEP_WLINK = 125,
        BORA_DUAL_WLINK = 126,
        GEMINI_RS = 128,
        GEMINI_WLINK = 129,
        GUARDIAN = 143,
        GUARDIAN_RS = 144,
        GUARDIAN_WLINK = 145,
        GUARDIAN_OBS_WLINK_ID = 146,
        GUARDIAN_OBS_ID = 147,
        GATE_X1_ML = 149,
        GUARDIAN_RS_WA = 151,
        GUARDIAN_WLINK_WA = 152,
        IMX_4G_WIFI = 155,
        TABLET = 251
    }

    /// <summary>
    /// Counts and switches kept for the wizard. The static instance below starts with every count
    /// at 0 and both flags false.
    /// </summary>
    public struct structWizardConfig
    {
        public int radioId;
        public int numDetector;
        public int numSiren;
        public int numTerminal;
        public int numCrypto;
        public int numProxy;
        public int numCodes;
        public bool prgWifi;
        public bool prgCommunicator;
    }

    public static structWizardConfig WizardConfig = new structWizardConfig();
    /// <summary>
    /// Resets per-session state: it clears ApplicationFile, replaces Centrale with an empty Core
    /// and creates a new cloud manager with its two handlers. Calling it again drops the previous
    /// Core and manager without detaching the old manager's handlers. Anything cached from the old
    /// Centrale is stale afterwards.
    /// </summary>
    public static void init()
    {
        ApplicationFile = "";
        Centrale = new Core();
        CloudManager = new ClsZENLELIXCloudManager();

        CloudManager.BetaProgramInfo += CloudManager_BetaProgramInfo;
        CloudManager.RequestError += CloudManager_RequestError;

    }
    public static void ShowMessage(string text, bool imgWarning = false)
    {
        // Invoke is synchronous and MessageBox.Show is modal, so a background caller waits here
        // until the user closes the box. Called from the UI thread, Invoke runs the delegate
        // directly. Application.Current must exist.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (imgWarning)
                MessageBox.Show(text, "Omnia", MessageBoxButton.OK, MessageBoxImage.Warning);
            else
                MessageBox.Show(text, "Omnia", MessageBoxButton.OK);
        });
    }
    /// <summary>
    /// Like ShowMessage, the check window is built on the UI thread, so the dongle's reply
    /// handlers may call it. ShowTimedError creates its window on the calling thread and must be
    /// called from the UI thread.
    /// </summary>
    public static void ShowTimedCheck(float Autoclose = 2)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // The window gets an empty title and empty text; only the autoclose value varies
            // between calls.
            FrmMessage OK = new FrmMessage("", "", Autoclose);
            OK.Show();
        });
    }
    public static void ShowTimedError(string Testo = "", float Autoclose = 4, bool wideMessage = false)
    {
        // Width is doubled before Show, so the window opens at its final size. Autoclose is passed
        // through unchanged.
        FrmMessageError OK = new FrmMessageError(Testo, Autoclose);
        if (wideMessage)
            OK.Width = OK.Width * 2;
        OK.Show();
    }
    public static void ShowProgress(string Titolo, string Descrizione = "")
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Reuses the open progress window if there is one, so a second ShowProgress call
            // retitles the existing window instead of stacking a new one.
            if (frmProgress == null)
                frmProgress = new FrmProgressMessage("", "");
            frmProgress.Titolo = Titolo;
            frmProgress.Descrizione = Descrizione;
            frmProgress.Show();
        });
    }
    public static void UpdateProgress(string Descrizione)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // With no window open, the description is also used as the title. ShowProgress runs
            // inline because Invoke called from the dispatcher thread executes immediately. As a
            // result frmProgress is already set when the next line runs, and that line writes the
            // same description again.
            if (frmProgress == null)
                ShowProgress(Descrizione);
            frmProgress!.Descrizione = Descrizione;
        });
    }
    public static void HideProgress()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (frmProgress == null)
                return;
            // Closing the window and clearing the field lets the next ShowProgress build a fresh
            // window. GC.Collect then forces a full collection after every close.
            frmProgress.Close();
            frmProgress = null;
            GC.Collect();
        });
    }
    public static void SaveLogsFile(string Categoria, string Function, string Index, string ErrorText, bool WriteToCloud = false)
    {
        string Time;
        string PathW;

        // ToShortDateString keeps only the date, in the current culture's format. Lines written on
        // the same day therefore share a timestamp and can only be ordered by their position in
        // the file.
        Time = DateTime.Now.ToShortDateString();

        // The directory is created on demand, so the append below does not fail on a missing
        // folder. Other I/O errors, such as a locked file, propagate to the caller, including
        // callers inside a catch block.
        if (Directory.Exists(ApplicationDocFilePath) == false)
            Directory.CreateDirectory(ApplicationDocFilePath);

        // The log is a single file named ErrorLogs, with no extension, inside the documents
        // folder. AppendAllText creates the file on the first write.
        PathW = Path.Combine(ApplicationDocFilePath, "ErrorLogs");
        // Each record is one line: date, category, function, index and text, separated by ' | '
        // and ended by '\n' only. Error text that contains line breaks spreads over several lines.
        File.AppendAllText(PathW, Time + " | " + Categoria + " | " + Function + " | " + Index + " | " + ErrorText + "\n");

        if (WriteToCloud)
        {
            // The cloud manager is created lazily here, wired the same way as in init, so cloud
            // logging also works before init has run.
            if (CloudManager == null)
            {
                CloudManager = new ClsZENLELIXCloudManager();

                CloudManager.BetaProgramInfo += CloudManager_BetaProgramInfo;
                CloudManager.RequestError += CloudManager_RequestError;
            }
            // Category and function are joined into one argument. The Index parameter is written
            // to the local file only and is not sent to the cloud.
            CloudManager.SendBetaProgramData("ErrorLogs", "ImxGate", Categoria + " | " + Function, ErrorText);
        }
    }
    #region RISPOSTE API CLOUD VIA HTTP PER REQUEST POST ASINCRONE
    /// <summary>
    /// Both this handler and the next are empty, so cloud request errors and beta-program replies
    /// have no effect in this class.
    /// </summary>
    private static void CloudManager_RequestError(object sender, EventArgs e)
    {
    }

    private static void CloudManager_BetaProgramInfo(object sender, EventArgs e)
    {
    }


    #endregion

    #region COLLEGAMENTO / STATO RETE
    /// <summary>
    /// Accepts anything IPAddress.TryParse accepts, including IPv6 text and shortened IPv4 forms
    /// such as '10.1'. It is therefore looser than GetIpValue, which requires exactly four dotted
    /// parts.
    /// </summary>
    public static bool IsIPAddress(string ipAddress)
    {
        bool ipIsValid = false;
        try
        {
            IPAddress ipAdd;
            ipIsValid = IPAddress.TryParse(ipAddress, out ipAdd);
        }
        catch (Exception)
        {
            return false;
        }
        return ipIsValid;
    }
    #endregion



    #region ================ CODE LEFT MENU ===================

    #region ==================== MODELLI ======================

    public static void SetTipoCentrale(enumPeriferiche modello)
    {
        // The byte cast keeps the enum's number, and every enumPeriferiche value fits in a byte.
        // TipoCentrale and the firmware checks in setiMXEventStringWithEventCode read this field
        // back.
        Centrale.head.IdDispositivo = (byte)modello;
    }
    public static EnumTipoDevice TipoCentrale(int modello)
    {
        // The cast lets callers pass the raw byte from head.IdDispositivo. Any model not listed,
        // including ids with no enum member, falls through to ALTRO. Example: 60 (IMX_PRO) gives
        // IMX, 121 (GATE_X1) gives GATE, and 14 gives ALTRO.
        switch ((enumPeriferiche)modello)
        {
            case enumPeriferiche.IMX:
            case enumPeriferiche.IMX_PRO:
            case enumPeriferiche.IMX_LITE:
            case enumPeriferiche.IMX_M:
            case enumPeriferiche.IMX_LITE_PLUS:
            case enumPeriferiche.IMX_LITE_PLUS_DISPLAY:
            case enumPeriferiche.IMX_PRO_MS:
            case enumPeriferiche.IMX_4G_WIFI:
                return EnumTipoDevice.IMX;

            case enumPeriferiche.INFINITE_CP24:
            case enumPeriferiche.INFINITE_CP128:
            case enumPeriferiche.INFINITE_CP3000:
                return EnumTipoDevice.INFINITE;

            case enumPeriferiche.GATE_X1:
            case enumPeriferiche.GATE_X1_ML:
            case enumPeriferiche.GATE_X2:
                return EnumTipoDevice.GATE;
        }
        return EnumTipoDevice.ALTRO;
    }
    public static System.Windows.Media.Imaging.BitmapImage ImmagineCentrale(int modello)
    {
        enumPeriferiche modelloEnum;
        System.Windows.Media.Imaging.BitmapImage bmpResult;

        modelloEnum = (enumPeriferiche)modello;

        // BeginInit and EndInit bracket the UriSource assignment, so the source is in place before
        // EndInit starts loading the image.
        bmpResult = new System.Windows.Media.Imaging.BitmapImage();
        bmpResult.BeginInit();
        // The IMX-family models split between two pictures. Models without a case share the
        // picture also used for IMX_PRO, IMX_M and IMX_PRO_MS.
        switch (modelloEnum)
        {
            case enumPeriferiche.IMX:
                bmpResult.UriSource = new Uri("/Img/iMX_Plus_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.IMX_PRO:
                bmpResult.UriSource = new Uri("/Img/centrale_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.IMX_LITE:
                bmpResult.UriSource = new Uri("/Img/iMX_Plus_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.IMX_M:
                bmpResult.UriSource = new Uri("/Img/centrale_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.IMX_LITE_PLUS:
                bmpResult.UriSource = new Uri("/Img/iMX_Plus_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.IMX_LITE_PLUS_DISPLAY:
                bmpResult.UriSource = new Uri("/Img/iMX_Plus_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.IMX_PRO_MS:
                bmpResult.UriSource = new Uri("/Img/centrale_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.IMX_4G_WIFI:
                bmpResult.UriSource = new Uri("/Img/iMX_Plus_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.INFINITE_CP24:
                bmpResult.UriSource = new Uri("/Img/Infinite_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.INFINITE_CP128:
                bmpResult.UriSource = new Uri("/Img/Infinite_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.INFINITE_CP3000:
                bmpResult.UriSource = new Uri("/Img/Infinite_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GATE_X1:
                bmpResult.UriSource = new Uri("/Img/Gate_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GATE_X2:
                bmpResult.UriSource = new Uri("/Img/Gate_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GATE_X1_ML:
                bmpResult.UriSource = new Uri("/Img/Gate_toon_256.png", UriKind.RelativeOrAbsolute);
                break;
            default:
                bmpResult.UriSource = new Uri("/Img/centrale_256.png", UriKind.RelativeOrAbsolute);
                break;
        }
        bmpResult.EndInit();
        return (bmpResult);
    }

    public static System.Windows.Media.Imaging.BitmapImage ImmaginePeriferica(int modello)
    {
        enumPeriferiche modelloEnum;
        System.Windows.Media.Imaging.BitmapImage bmpResult;

        modelloEnum = (enumPeriferiche)modello;
        bmpResult = new System.Windows.Media.Imaging.BitmapImage();

        bmpResult.BeginInit();
        // Several ids from one product line share a picture. An id without a case falls back to
        // the logo image, so a newly added model shows the logo until it gets a case here.
        switch (modelloEnum)
        {
            case enumPeriferiche.MISTRAL_RS:
                bmpResult.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.MISTRAL_RS_AMK:
                bmpResult.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.MISTRAL_WLINK:
                bmpResult.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.MISTRAL_WLINK_DT:
                bmpResult.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.MISTRAL_WLINK_DT_AMK:
                bmpResult.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.MISTRAL_WLINK_PIR_AMK:
                bmpResult.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GHIBLI_RS:
                bmpResult.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GHIBLI_WLINK:
                bmpResult.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GHIBLI_WLINK_DT:
                bmpResult.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GHIBLI_WLINK_DT_AMK:
                bmpResult.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GHIBLI_WLINK_PIR_AMK:
                bmpResult.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.ORION_WLINK:
                bmpResult.UriSource = new Uri("/Img/Orion_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.ORION_WLINK_DT:
                bmpResult.UriSource = new Uri("/Img/Orion_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.VEGA_RS:
                bmpResult.UriSource = new Uri("/Img/Vega_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.VEGA_WLINK:
                bmpResult.UriSource = new Uri("/Img/Vega_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.VEGA_DUAL_WLINK:
                bmpResult.UriSource = new Uri("/Img/Vega_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.FULLDOOR:
                bmpResult.UriSource = new Uri("/Img/Fulldoor_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.MINIDOOR:
                bmpResult.UriSource = new Uri("/Img/Minidoor_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.MICRODOOR:
                bmpResult.UriSource = new Uri("/Img/Microdoor_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.MICRODOOR_SX:
                bmpResult.UriSource = new Uri("/Img/Microdoor_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.UNIGUARD:
                bmpResult.UriSource = new Uri("/Img/Uniguard_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.SENSE:
                bmpResult.UriSource = new Uri("/Img/Sense_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.NEMO_WLINK:
                bmpResult.UriSource = new Uri("/Img/NEmo_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.SIRIO_RS:
                bmpResult.UriSource = new Uri("/Img/Sirio_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.SIRIO_WLINK:
                bmpResult.UriSource = new Uri("/Img/Sirio_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.SENTINEL_WLINK:
                bmpResult.UriSource = new Uri("/Img/Sentinel_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.SENTINEL_I_WLINK:
                bmpResult.UriSource = new Uri("/Img/Sentinel_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.SENTINEL_RS:
                bmpResult.UriSource = new Uri("/Img/Sentinel_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.SENTINEL_IRS:
                bmpResult.UriSource = new Uri("/Img/Sentinel_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.INNOVA_RS:
                bmpResult.UriSource = new Uri("/Img/Innova.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.INNOVA_RS_HID:
                bmpResult.UriSource = new Uri("/Img/Innova.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.INNOVA_OUTDOOR_RS_ST:
                bmpResult.UriSource = new Uri("/Img/InnovaOutdoor_std.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.INNOVA_OUTDOOR_RS_WA:
                bmpResult.UriSource = new Uri("/Img/InnovaOutdoor_std.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.INNOVA_OUTDOOR_RS_OST:
                bmpResult.UriSource = new Uri("/Img/InnovaOutdoor_std.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.INNOVA_OUTDOOR_RS_OWA:
                bmpResult.UriSource = new Uri("/Img/InnovaOutdoor_std.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GEMINI_WLINK:
                bmpResult.UriSource = new Uri("/Img/Gemini_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GEMINI_RS:
                bmpResult.UriSource = new Uri("/Img/Gemini_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.BORA_RS:
                bmpResult.UriSource = new Uri("/Img/Bora_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.BORA_WLINK:
                bmpResult.UriSource = new Uri("/Img/Bora_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.BORA_DUAL_WLINK:
                bmpResult.UriSource = new Uri("/Img/Bora_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.OBSERVER:
                bmpResult.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.OBSERVER_AMK:
                bmpResult.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.OBSERVER_WLINK:
                bmpResult.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.OBSERVER_DUAL_WLINK:
                bmpResult.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.OBSERVER_DUAL_WLINK_AMK:
                bmpResult.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GUARDIAN_RS:
                bmpResult.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GUARDIAN:
                bmpResult.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GUARDIAN_RS_WA:
                bmpResult.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GUARDIAN_OBS_ID:
                bmpResult.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GUARDIAN_WLINK:
                bmpResult.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GUARDIAN_WLINK_WA:
                bmpResult.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.GUARDIAN_OBS_WLINK_ID:
                bmpResult.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.VOX_WLINK:
                bmpResult.UriSource = new Uri("/Img/Vox_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.BEEP_WLINK:
                bmpResult.UriSource = new Uri("/Img/Beep_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.EVO_WLINK:
                bmpResult.UriSource = new Uri("/Img/Evo_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.FLY_WLINK:
                bmpResult.UriSource = new Uri("/Img/Fly_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.VISION_WLINK:
                bmpResult.UriSource = new Uri("/Img/Vision_toon_noborder.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.APE_WLINK:
                bmpResult.UriSource = new Uri("/Img/ape_toon.png", UriKind.RelativeOrAbsolute);
                break;
            case enumPeriferiche.APE_WLINK_PROXY:
                bmpResult.UriSource = new Uri("/Img/ape_toon.png", UriKind.RelativeOrAbsolute);
                break;
            default:
                bmpResult.UriSource = new Uri("/Img/Logo_ZENLELIX_White.png", UriKind.RelativeOrAbsolute);
                break;
        }
        bmpResult.EndInit();
        return (bmpResult);
    }
    public static System.Windows.Media.Imaging.BitmapImage ImmagineStatoLineaCanale(int stato)
    {

        System.Windows.Media.Imaging.BitmapImage bmpResult = new System.Windows.Media.Imaging.BitmapImage();
        bmpResult.BeginInit();
        // States 0, 1 and 2 each have their own picture. Any other number, negatives included,
        // shows the unknown-sensor icon.
        switch (stato)
        {
            case 0:
                bmpResult.UriSource = new Uri("/Img/sensor_attivo_256.png", UriKind.RelativeOrAbsolute);
                break;
            case 1:
                bmpResult.UriSource = new Uri("/Img/sensor_escluso_256.png", UriKind.RelativeOrAbsolute);
                break;
            case 2:
                bmpResult.UriSource = new Uri("/Img/sensor_adjust_256.png", UriKind.RelativeOrAbsolute);
                break;
            default:
                bmpResult.UriSource = new Uri("/Img/sensor_unknown_256.png", UriKind.RelativeOrAbsolute);
                break;
        }
        bmpResult.EndInit();

        return (bmpResult);

    }//public static System.Windows.Media.Imaging.BitmapImage ImmagineStatoLineaCanale(int stato)

    public static System.Windows.Media.Imaging.BitmapImage LoadImageFromPath(string Path)
    {
        System.Windows.Media.Imaging.BitmapImage bmpResult = new System.Windows.Media.Imaging.BitmapImage();
        bmpResult.BeginInit();
        // RelativeOrAbsolute lets the same method take either a full path or a relative one.
        // Loading starts at EndInit.
        bmpResult.UriSource = new Uri(Path, UriKind.RelativeOrAbsolute);
        bmpResult.EndInit();

        return (bmpResult);
    }
    public static System.Windows.Media.Imaging.BitmapImage ImmagineTipoLinea(int Tipo)
    {

        System.Windows.Media.Imaging.BitmapImage bmpResult = new System.Windows.Media.Imaging.BitmapImage();
        bmpResult.BeginInit();
        // Type 3 is the only type with its own picture. Types 0, 1, 2 and 4 share one picture, and
        // any other value gets the unknown icon.
        switch (Tipo)
        {
            case 0:
                bmpResult.UriSource = new Uri("/Img/io_std.png", UriKind.RelativeOrAbsolute);
                break;
            case 1:
                bmpResult.UriSource = new Uri("/Img/io_std.png", UriKind.RelativeOrAbsolute);
                break;
            case 2:
                bmpResult.UriSource = new Uri("/Img/io_std.png", UriKind.RelativeOrAbsolute);
                break;
            case 3:
                bmpResult.UriSource = new Uri("/Img/io_dac.png", UriKind.RelativeOrAbsolute);
                break;
            case 4:
                bmpResult.UriSource = new Uri("/Img/io_std.png", UriKind.RelativeOrAbsolute);
                break;
            default:
                bmpResult.UriSource = new Uri("/Img/sensor_unknown_256.png", UriKind.RelativeOrAbsolute);
                break;
        }
        bmpResult.EndInit();

        return (bmpResult);

    }//
    public static System.Windows.Media.Imaging.BitmapImage ImmagineTipoCodice(uint tipo)
    {

        System.Windows.Media.Imaging.BitmapImage bmpResult = new System.Windows.Media.Imaging.BitmapImage();
        bmpResult.BeginInit();
        // The three type bits are tested from highest to lowest, as in TipoCodice, so a value with
        // several of them set is classified by the highest. The two top bits share one picture,
        // although TipoCodice names them differently. With none of the three set, the code counts
        // as numeric.
        if ((tipo & 0x80000000) != 0)
        {
            bmpResult.UriSource = new Uri("/Img/zenlelix_code_proxy_256.png", UriKind.RelativeOrAbsolute);
        }
        else if ((tipo & 0x40000000) != 0)
        {
            bmpResult.UriSource = new Uri("/Img/zenlelix_code_proxy_256.png", UriKind.RelativeOrAbsolute);
        }
        else if ((tipo & 0x20000000) != 0)
        {
            bmpResult.UriSource = new Uri("/Img/zenlelix_code_radio_256.png", UriKind.RelativeOrAbsolute);
        }
        else
            bmpResult.UriSource = new Uri("/Img/zenlelix_code_numeric_256.png", UriKind.RelativeOrAbsolute);
        bmpResult.EndInit();

        return (bmpResult);

    }
    /// <summary>
    /// Types 1, 2 and 3 have their own pictures. Any other type shows the unknown icon.
    /// </summary>
    public static System.Windows.Media.Imaging.BitmapImage ImmagineTerminale(int Tipo)
    {
        System.Windows.Media.Imaging.BitmapImage bmpResult = new System.Windows.Media.Imaging.BitmapImage();
        bmpResult.BeginInit();

        switch (Tipo)
        {
            case 1:
                bmpResult.UriSource = new Uri("/Img/Vision_toon_noborder.png", UriKind.RelativeOrAbsolute);
                break;

            case 2:
                bmpResult.UriSource = new Uri("/Img/Starlight_toon_bg.png", UriKind.RelativeOrAbsolute);
                break;

            case 3:
                bmpResult.UriSource = new Uri("/Img/smallreader_toon.png", UriKind.RelativeOrAbsolute);
                break;

            default:
                bmpResult.UriSource = new Uri("/Img/sensor_unknown_256.png", UriKind.RelativeOrAbsolute);
                break;
        }

        bmpResult.EndInit();
        return (bmpResult);

    }
    public static System.Windows.Media.Imaging.BitmapImage ImmagineSirena(int Tipo, int SirenIndex)
    {
        System.Windows.Media.Imaging.BitmapImage bmpResult = new System.Windows.Media.Imaging.BitmapImage();
        bmpResult.BeginInit();

        // A source is set only for Tipo 1 and Tipo 2. Centrale.head.TipoSirene is indexed only in
        // the Tipo 2 branch, so SirenIndex matters only there and must be a valid index into that
        // array.
        switch (Tipo)
        {
            case 1:
                bmpResult.UriSource = new Uri("/Img/Diesis_toon.png", UriKind.RelativeOrAbsolute);
                break;

            case 2:
                // The siren's model id from head selects the picture. The two FLY models get their
                // own; every other id gets the picture shared with DSOUND and EVO_DRS.
                switch ((enumPeriferiche)Centrale.head.TipoSirene[SirenIndex])
                {
                    case enumPeriferiche.FLY:
                        bmpResult.UriSource = new Uri("/Img/Fly_toon.png", UriKind.RelativeOrAbsolute);
                        break;
                    case enumPeriferiche.FLY_RS:
                        bmpResult.UriSource = new Uri("/Img/Fly_toon.png", UriKind.RelativeOrAbsolute);
                        break;
                    case enumPeriferiche.DSOUND:
                        bmpResult.UriSource = new Uri("/Img/Evo_toon.png", UriKind.RelativeOrAbsolute);
                        break;
                    case enumPeriferiche.EVO_DRS:
                        bmpResult.UriSource = new Uri("/Img/Evo_toon.png", UriKind.RelativeOrAbsolute);
                        break;
                    default:
                        bmpResult.UriSource = new Uri("/Img/Evo_toon.png", UriKind.RelativeOrAbsolute);
                        break;
                }
                break;
        }

        bmpResult.EndInit();
        return (bmpResult);
    }
    public static System.Windows.Media.Imaging.BitmapImage ImmagineLed(bool Acceso)
    {

        System.Windows.Media.Imaging.BitmapImage bmpResult = new System.Windows.Media.Imaging.BitmapImage();
        bmpResult.BeginInit();
        if (Acceso)
            bmpResult.UriSource = new Uri("/Img/led_on_32.png", UriKind.RelativeOrAbsolute);
        else
            bmpResult.UriSource = new Uri("/Img/led_off_32.png", UriKind.RelativeOrAbsolute);
        bmpResult.EndInit();
        return (bmpResult);
    }
    public static System.Windows.Media.Imaging.BitmapImage ImmagineLampadina(bool Acceso)
    {

        System.Windows.Media.Imaging.BitmapImage bmpResult = new System.Windows.Media.Imaging.BitmapImage();
        bmpResult.BeginInit();
        if (Acceso)
            bmpResult.UriSource = new Uri("/Img/icons8-luce-accesa-100.png", UriKind.RelativeOrAbsolute);
        else
            bmpResult.UriSource = new Uri("/Img/icons8-luce-spenta-100.png", UriKind.RelativeOrAbsolute);
        bmpResult.EndInit();
        return (bmpResult);
    }
    public static string TipoCodice(uint tipo)
    {
        string stringaTipo = "";
        // Same bit order as ImmagineTipoCodice and as the type recovery in
        // ResetProgrammingToEasyMode. Example: 0x60000000 has both 0x40000000 and 0x20000000 set
        // and is reported as 'Keeloq'.
        if ((tipo & 0x80000000) != 0)
        {
            stringaTipo = "Proxy";
        }
        else if ((tipo & 0x40000000) != 0)
        {
            stringaTipo = "Keeloq";
        }
        else if ((tipo & 0x20000000) != 0)
        {
            stringaTipo = "Crypto";
        }
        else
            stringaTipo = "Numerico";
        return stringaTipo;
    }
    public static string GetFwVersion()
    {
        // A major version of 0 gives the placeholder text. Revisions below 10 get a leading zero,
        // so 11 and 5 print as '11.05', while 11 and 16 print as '11.16'. A revision of 100 or
        // more prints all of its digits.
        if (Centrale.head.VersionePrincipale != 0)
        {
            string ver = Convert.ToString(Centrale.head.VersioneRevisioni);
            if (Centrale.head.VersioneRevisioni < 10)
                ver = "0" + ver;
            return Centrale.head.VersionePrincipale.ToString() + "." + ver;
        }
        return "##.##";

    }
    public static bool IsFirmwareUpdated(int DeviceFirmware, int DeviceRevision, int MinFirmware, int MinRevision)
    {
        // Compares the major numbers first and looks at the revision only when they are equal; the
        // minimum itself counts as updated. Example with a minimum of 11.16: 11.16 and 12.0 pass,
        // while 11.15 and 10.99 fail.
        if (DeviceFirmware > MinFirmware || (DeviceFirmware == MinFirmware && DeviceRevision >= MinRevision))
            return true;
        return false;
    }


    public static int GetNumTerminaliVision()
    {
        int Number = 0;

        int i;
        uint A;
        uint B;
        // Bit i of TerminalTypes and bit i of TerminalStarlight together classify terminal i.
        // Types set with starlight clear counts here; both clear counts as proxy; types clear with
        // starlight set counts as starlight; both set counts in none of the three. Example: 3
        // terminals, types 0b011 and starlight 0b100 give 2 here, 0 proxy and 1 starlight. 2^i
        // must fit in a uint, so more than 32 installed terminals makes Convert.ToUInt32 throw.
        for (i = 0; i < Centrale.head.InstalledTerminals; i++)
        {
            A = System.Convert.ToUInt32(Math.Pow(2, i)) & Centrale.head.TerminalTypes;
            B = System.Convert.ToUInt32(Math.Pow(2, i)) & Centrale.head.TerminalStarlight;
            if (A != 0 && B == 0)
                Number++;
        }
        return (Number);

    }

    public static int GetNumTerminaliProxy()
    {
        int Number = 0;

        int i;
        uint A;
        uint B;
        // Counts terminals whose bits are clear in both masks. A terminal is therefore proxy
        // unless one of the two masks marks it.
        for (i = 0; i < Centrale.head.InstalledTerminals; i++)
        {
            A = System.Convert.ToUInt32(Math.Pow(2, i)) & Centrale.head.TerminalTypes;
            B = System.Convert.ToUInt32(Math.Pow(2, i)) & Centrale.head.TerminalStarlight;
            if (A == 0 && B == 0)
                Number++;
        }
        return (Number);

    }
    public static int GetNumTerminaliStarlight()
    {
        int Number = 0;

        int i;
        uint A;
        uint B;
        // Counts terminals whose starlight bit alone is set, using the same bit test as the two
        // counters above.
        for (i = 0; i < Centrale.head.InstalledTerminals; i++)
        {
            A = System.Convert.ToUInt32(Math.Pow(2, i)) & Centrale.head.TerminalTypes;
            B = System.Convert.ToUInt32(Math.Pow(2, i)) & Centrale.head.TerminalStarlight;
            if (A == 0 && B != 0)
                Number++;
        }
        return (Number);

    }
    public static string GetRfPortSlot1()
    {
        // Bit 0x0004 of InstalledOptions marks the first RF port as present, and bit 0x0008 then
        // selects the 8 label over the 4 label. Bit 0x0008 without 0x0004 still gives '-'.
        if ((Centrale.head.InstalledOptions & 0x0004) != 0)
        {//RF è installata
            if ((Centrale.head.InstalledOptions & 0x0008) != 0)
            {
                return ("Rf 8");
            }
            else { return "Rf 4"; }
        }

        return ("-");
    }
    public static string GetRfPortSlot2()
    {
        // Same pattern one pair of bits higher: 0x0010 marks presence and 0x0020 selects the 8
        // label.
        if ((Centrale.head.InstalledOptions & 0x0010) != 0)
        {//RF2 è installata
            if ((Centrale.head.InstalledOptions & 0x0020) != 0)
            {
                return ("Rf 8");
            }
            else { return "Rf 4"; }
        }

        return ("-");
    }
    public static string GetMulticonnectPresente()
    {
        // Bit 0x0002 marks the module as present, and bit 0x1000 then selects '4G' over '2G'. Bit
        // 0x1000 is ignored when 0x0002 is clear.
        if ((Centrale.head.InstalledOptions & 0x0002) != 0)
        {//MULTICONNECT è presente
            if ((Centrale.head.InstalledOptions & 0x1000) != 0)
            {
                return ("4G");
            }
            else
                return ("2G");
        }

        return ("-");
    }
    public static string GetTelcomPresente()
    {
        // Unlike the RF and module checks, this check and GetWifiPresente report presence only, as
        // 'Si' or '-', from bits 0x0080 and 0x0200.
        if ((Centrale.head.InstalledOptions & 0x0080) != 0)
        {//TELCOM è presente
            return "Si";
        }

        return ("-");
    }
    public static string GetWifiPresente()
    {
        if ((Centrale.head.InstalledOptions & 0x0200) != 0)
        {//WIFI è presente
            return "Si";
        }

        return ("-");
    }
    #endregion
    #endregion

    #region ================ CODE PROGRAMMAZIONE ===================
    /// <summary>
    /// Ritorna il numero di canali occupati
    /// </summary>
    /// <returns></returns>
    public static int GetNumCanaliOccupati()
    {
        // The scan bound is the fixed value 80, not Centrale.MaxCanali. Channels below NumIplus *
        // 10 are never scanned but are always added at the end. Example: NumIplus 2 gives
        // FirstIndex 20; if 5 of channels 20 to 79 have a nonzero device, the result is 25. A null
        // parsed array returns 0 without looking at prog.
        int res = 0;

        //PRIMA CICLO SUI DATI PARSATI
        if (Centrale.temp.SystemData.prgCanaleDispositivo == null)
            return 0;

        //saltiamo i canali iplus che sono attaccati alla centrale
        int FirstIndex = Centrale.head.NumIplus * 10;
        for (int i = FirstIndex; i < 80; i++)
            if (Centrale.temp.SystemData.prgCanaleDispositivo[i] != 0)
                res++;

        //POI CICLO SULLA CENTRALE SE LA PRIMA è 0
        if (res == 0)
        {
            for (int i = FirstIndex; i < 80; i++)
                if (Centrale.prog.PrgCanaleDispositivo[i] != 0)
                    res++;
        }

        res += FirstIndex; //i canali iplus sono occupati dai 10 ingressi iplus
        return res;
    }
    public static int GetNumTerminaliWlink()
    {
        // Scans a fixed 16 slots, counting a slot when its type byte is nonzero. The programming
        // copy is consulted only when every parsed slot is 0, so a parsed table with even one
        // entry hides the programming values. A null parsed array returns 0.
        int res = 0;

        //PRIMA CICLO SUI DATI PARSATI
        if (Centrale.temp.SystemData.prgWlinkTerminaliTipo == null)
            return 0;

        for (int i = 0; i < 16; i++)
            if (Centrale.temp.SystemData.prgWlinkTerminaliTipo[i] != 0)
                res++;

        //POI CICLO SULLA CENTRALE SE LA PRIMA è 0
        if (res == 0)
        {
            for (int i = 0; i < 16; i++)
                if (Centrale.prog.PrgWlinkTerminaliTipo[i] != 0)
                    res++;
        }
        return res;
    }
    public static int GetNumSireneWlink()
    {
        // Same 16-slot rule as GetNumTerminaliWlink, applied to the siren type tables. Type 0,
        // EnumWlinkTipi.DISABILITATO, is the value that counts as free.
        int res = 0;

        //PRIMA CICLO SUI DATI PARSATI
        if (Centrale.temp.SystemData.prgWlinkSireneTipo == null)
            return 0;

        for (int i = 0; i < 16; i++)
            if (Centrale.temp.SystemData.prgWlinkSireneTipo[i] != 0)
                res++;

        //POI CICLO SULLA CENTRALE SE LA PRIMA è 0
        if (res == 0)
        {
            for (int i = 0; i < 16; i++)
                if (Centrale.prog.PrgWlinkSireneTipo[i] != 0)
                    res++;
        }
        return res;
    }
    public static string GetUidString()
    {
        string res;
        byte i;
        res = "";
        // Joins the first 12 UID bytes as decimal numbers, each preceded by a dot, and
        // Substring(1) then removes the leading dot. Example: bytes 1, 2, 255 and so on give
        // '1.2.255...'. UID must hold at least 12 bytes.
        for (i = 0; i <= 12 - 1; i++)
        {
            res += "." + Convert.ToString(Centrale.head.UID[i]);
        }
        res = res.Substring(1);
        return res;
    }//function GetUidString()
    public static string GetIpString(uint IpAddress)
    {
        byte[] Buffere = Utils.UInt32ToBytes(IpAddress, TypeEndian.LITTLE_ENDIAN);
        return Buffere[0] + "." + Buffere[1] + "." + Buffere[2] + "." + Buffere[3];
    }
    public static uint GetIpValue(string IpAddress)
    {
        // RemoveEmptyEntries drops empty parts before the count check, so '1..2.3.4' passes as
        // four parts and yields 1.2.3.4. A part that is not an integer makes Convert.ToInt32
        // throw, and that exception is not caught here.
        string[] IP = IpAddress.Split(".", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (IP.Length != 4)
            return 0;
        for (int i = 0; i < 4; i++)
        {
            if (!CheckValueLimits(Convert.ToInt32(IP[i]), 0, 255))
                return 0;
        }

        return ((Convert.ToUInt32(IP[3]) << 24) + (Convert.ToUInt32(IP[2]) << 16) + (Convert.ToUInt32(IP[1]) << 8) + (Convert.ToUInt32(IP[0]) << 0));
    }

    /// <summary>
    /// Dato un codice, restituisce il suo valore in esadecimale.
    /// Le cifre occupano i nibble meno significativi, quelli restanti valgono F.
    /// es. 123456 --> 0xFF123456
    /// </summary>
    /// <param name="code"> codice da inserire</param>
    public static uint GetCodiceFromString(string code)
    {
        // Starting from all ones means that unused high nibbles stay F, and non-digit characters
        // are skipped. More than eight digits shift the earliest ones out, keeping the last eight:
        // '123456789' gives 0x23456789. An empty or digit-free string returns 0xFFFFFFFF, the
        // marker GetIndexCodiceLibero treats as a free code slot.
        uint ret = 0xFFFFFFFF;
        byte[] buffer = new byte[4];

        for (int i = 0; i < code.Length; i++)
        {
            char c = code.ToCharArray()[i];
            if (c >= '0' && c <= '9')
            {
                // Each digit shifts the value one nibble to the left and fills the low nibble with
                // the digit; c - 48 turns '0' to '9' into 0 to 9. Example '12': 0xFFFFFFFF becomes
                // 0xFFFFFFF1, then 0xFFFFFF12.
                ret <<= 4;
                ret |= (uint)(c - 48);
            }

        }

        return ret;
    }
    public static bool CodicePresente(uint value)
    {
        // Looks for an exact 32-bit match across all MaxUtenti slots. Free slots hold 0xFFFFFFFF,
        // so asking for that value returns true whenever any slot is free.
        for (int j = 0; j < Centrale.MaxUtenti; j++)
        {
            if (Centrale.prog.PrgCodiceNumero[j] == value)
                return true;
        }
        return false;
    }
    public static bool RadiocomandoPresente(uint value)
    {
        for (int j = 0; j < Centrale.MaxUtenti; j++)
        {
            // Only the upper 16 bits are compared, so 0x12345678 matches a stored 0x1234ABCD. Free
            // slots hold 0xFFFFFFFF, so any value whose upper half is 0xFFFF matches whenever a
            // slot is free. That includes any code of four or fewer digits built by
            // GetCodiceFromString.
            if ((Centrale.prog.PrgCodiceNumero[j] & 0xFFFF_0000) == (value & 0xFFFF_0000))
                return true;
        }
        return false;
    }
    public static string GetWlinkProtocol(int protocol)
    {
        // 0 gives an empty string. Unknown values are shown in upper-case hex without padding, so
        // 0x5A reads 'CUSTOM WLINK PROTOCOL: 5A' and 7 reads 'CUSTOM WLINK PROTOCOL: 7'.
        switch (protocol)
        {
            case 0:
                return "";
            case 0x40:
                return "MICROLOGIC WLINK PROTOCOL";
            case 0x41:
                return "ESD WLINK PROTOCOL";
            default:
                return "CUSTOM WLINK PROTOCOL: " + protocol.ToString("x").ToUpper();

        }
    }
    public static bool ProgrammazioneDefault()
    {
        // Every check must pass for the programming to count as default: the first code must equal
        // what GetCodiceFromString builds from eight '1' digits, the site code must equal the
        // fixed value, and every channel address, channel group mask and line group mask must be
        // zero. The first difference returns false at once, and no other fields are examined.
        if (Centrale.prog.PrgCodiceNumero[0] != 0x1111_1111)
            return false;
        if (Centrale.prog.PrgWlinkSiteCode != 0x1A8B)
            return false;
        for (int i = 0; i < Centrale.MaxCanali; i++)
        {
            if (Centrale.prog.PrgCanaleIndirizzo[i] != 0)
                return false;
            if (Centrale.prog.PrgCanaleGruppi[i] != 0)
                return false;
        }
        for (int i = 0; i < Centrale.MaxLineeFilari; i++)
        {
            if (Centrale.prog.PrgLineaGruppi[i] != 0)
                return false;
        }
        return true;
    }
    #endregion

    #region ==================== CODE PERIFERICHE ======================
    public static bool DetectorHasC1C2(byte DetectorId)
    {
        // Models are matched against an explicit list. A model added to enumPeriferiche answers
        // false here, and in the other Detector checks, until it is listed.
        enumPeriferiche modello = (enumPeriferiche)DetectorId;
        switch (modello)
        {
            case enumPeriferiche.FULLDOOR:
            case enumPeriferiche.MICRODOOR:
            case enumPeriferiche.MICRODOOR_SX:
            case enumPeriferiche.VEGA_DUAL_WLINK:
            case enumPeriferiche.VEGA_WLINK:
            case enumPeriferiche.RSBLOCK:
                return true;
        }
        return false;
    }
    public static bool DetectorHasMems(byte DetectorId)
    {
        enumPeriferiche modello = (enumPeriferiche)DetectorId;
        // Covers every model that DetectorHasAntimask accepts, plus MINIDOOR.
        if (modello == enumPeriferiche.MISTRAL_WLINK_DT_AMK ||
            modello == enumPeriferiche.MISTRAL_WLINK_PIR_AMK)
            return true;
        if (modello == enumPeriferiche.GHIBLI_WLINK_DT_AMK ||
            modello == enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
            return true;
        if (modello == enumPeriferiche.SIRIO_WLINK ||
            modello == enumPeriferiche.SENTINEL_WLINK)
            return true;
        if (modello == enumPeriferiche.SENSE)
            return true;
        if (modello == enumPeriferiche.FULLDOOR || modello == enumPeriferiche.MINIDOOR)
            return true;
        if (modello == enumPeriferiche.GEMINI_WLINK)
            return true;
        if (modello == enumPeriferiche.GUARDIAN_WLINK_WA || modello == enumPeriferiche.GUARDIAN_WLINK)
            return true;
        return false;
    }
    public static bool DetectorHasAntimask(byte DetectorId)
    {
        enumPeriferiche modello = (enumPeriferiche)DetectorId;
        // The same list as DetectorHasMems, without MINIDOOR.
        if (modello == enumPeriferiche.MISTRAL_WLINK_DT_AMK ||
            modello == enumPeriferiche.MISTRAL_WLINK_PIR_AMK)
            return true;
        if (modello == enumPeriferiche.GHIBLI_WLINK_DT_AMK ||
            modello == enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
            return true;
        if (modello == enumPeriferiche.SIRIO_WLINK ||
            modello == enumPeriferiche.SENTINEL_WLINK)
            return true;
        if (modello == enumPeriferiche.SENSE)
            return true;

        if (modello == enumPeriferiche.FULLDOOR)
            return true;

        if (modello == enumPeriferiche.GEMINI_WLINK)
            return true;
        if (modello == enumPeriferiche.GUARDIAN_WLINK || modello == enumPeriferiche.GUARDIAN_WLINK_WA)
            return true;

        return false;
    }
    public static bool DetectorHasVibro(byte DetectorId)
    {
        enumPeriferiche modello = (enumPeriferiche)DetectorId;
        // Every model accepted here is also accepted by DetectorHasAntimask. SENSE, FULLDOOR and
        // GEMINI_WLINK are accepted there but not here.
        if (modello == enumPeriferiche.MISTRAL_WLINK_DT_AMK ||
            modello == enumPeriferiche.MISTRAL_WLINK_PIR_AMK)
            return true;
        if (modello == enumPeriferiche.GHIBLI_WLINK_DT_AMK ||
            modello == enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
            return true;
        if (modello == enumPeriferiche.SIRIO_WLINK ||
            modello == enumPeriferiche.SENTINEL_WLINK)
            return true;
        if (modello == enumPeriferiche.GUARDIAN_WLINK || modello == enumPeriferiche.GUARDIAN_WLINK_WA)
            return true;
        return false;
    }
    public static bool DetectorHasCamera(byte DetectorId)
    {
        // The list covers all five OBSERVER variants, the two INNOVA_OUTDOOR variants with O in
        // the suffix, and the two GUARDIAN_OBS ids.
        enumPeriferiche modello = (enumPeriferiche)DetectorId;
        if (modello == enumPeriferiche.OBSERVER_WLINK ||
            modello == enumPeriferiche.OBSERVER_DUAL_WLINK)
            return true;
        if (modello == enumPeriferiche.INNOVA_OUTDOOR_RS_OST ||
            modello == enumPeriferiche.INNOVA_OUTDOOR_RS_OWA)
            return true;
        if (modello == enumPeriferiche.GUARDIAN_OBS_ID || modello == enumPeriferiche.GUARDIAN_OBS_WLINK_ID)
            return true;
        if (modello == enumPeriferiche.OBSERVER)
            return true;
        if (modello == enumPeriferiche.OBSERVER_AMK || modello == enumPeriferiche.OBSERVER_DUAL_WLINK_AMK)
            return true;
        if (modello == enumPeriferiche.GUARDIAN_OBS_WLINK_ID)
            return true;
        return false;
    }
    public static bool DetectorIsRadio(byte DetectorId)
    {
        // True only for the listed models. A name ending in WLINK is not enough: OBSERVER_WLINK,
        // VISION_WLINK and EVO_WLINK are absent, while FULLDOOR, UNIGUARD and SENSE are included
        // even though their names lack WLINK.
        enumPeriferiche modello = (enumPeriferiche)DetectorId;
        if (modello == enumPeriferiche.MISTRAL_WLINK ||
            modello == enumPeriferiche.MISTRAL_WLINK_DT)
            return true;
        if (modello == enumPeriferiche.MISTRAL_WLINK_DT_AMK ||
            modello == enumPeriferiche.MISTRAL_WLINK_PIR_AMK)
            return true;
        if (modello == enumPeriferiche.GHIBLI_WLINK ||
            modello == enumPeriferiche.GHIBLI_WLINK_DT)
            return true;
        if (modello == enumPeriferiche.ORION_WLINK ||
            modello == enumPeriferiche.ORION_WLINK_DT)
            return true;
        if (modello == enumPeriferiche.GHIBLI_WLINK_DT_AMK ||
            modello == enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
            return true;
        if (modello == enumPeriferiche.SIRIO_WLINK ||
            modello == enumPeriferiche.SENTINEL_WLINK)
            return true;
        if (modello == enumPeriferiche.OBSERVER_DUAL_WLINK)
            return true;
        if (modello == enumPeriferiche.OBSERVER_DUAL_WLINK_AMK)
            return true;
        if (modello == enumPeriferiche.SENTINEL_I_WLINK)
            return true;
        if (modello == enumPeriferiche.SENSE)
            return true;
        if (modello == enumPeriferiche.NEMO_WLINK)
            return true;
        if (modello == enumPeriferiche.UNIGUARD)
            return true;
        if (modello == enumPeriferiche.FULLDOOR)
            return true;
        if (modello == enumPeriferiche.MICRODOOR || modello == enumPeriferiche.MICRODOOR_SX)
            return true;
        if (modello == enumPeriferiche.FULLDOOR)
            return true;
        if (modello == enumPeriferiche.MINIDOOR)
            return true;
        if (modello == enumPeriferiche.GEMINI_WLINK)
            return true;
        if (modello == enumPeriferiche.GUARDIAN_WLINK)
            return true;
        if (modello == enumPeriferiche.GUARDIAN_WLINK_WA)
            return true;
        if (modello == enumPeriferiche.GUARDIAN_OBS_WLINK_ID)
            return true;
        if (modello == enumPeriferiche.VEGA_DUAL_WLINK || modello == enumPeriferiche.VEGA_WLINK)
            return true;
        if (modello == enumPeriferiche.BORA_WLINK || modello == enumPeriferiche.BORA_DUAL_WLINK)
            return true;
        return false;
    }
    #endregion

    #region ==================== CODE GRUPPI ======================

    /// <summary>
    /// Mostra i gruppi a partire dal gruppo 1, indipendentemente da come è impostato.
    /// </summary>
    /// <param name="Gruppi"></param>
    /// <returns></returns>
    public static string GetGruppiString(uint Gruppi, bool shifted = false)
    {
        string str = "";
        // The result is always eight characters. Unshifted, bits 0x01 to 0x80 print as 1 to 8;
        // shifted, bits 0x02 to 0x100 do, so bit 0x01 is ignored. Example: 0x05 gives '1-3-----'
        // unshifted, while the shifted form needs 0x0A for the same text. Bits beyond the last
        // shown bit are not displayed.
        if (!shifted)
        {
            if ((Gruppi & 0x0001) != 0)
                str += "1";
            else
                str += "-";
            if ((Gruppi & 0x002) != 0)
                str += "2";
            else
                str += "-";
            if ((Gruppi & 0x0004) != 0)
                str += "3";
            else
                str += "-";
            if ((Gruppi & 0x0008) != 0)
                str += "4";
            else
                str += "-";
            if ((Gruppi & 0x0010) != 0)
                str += "5";
            else
                str += "-";
            if ((Gruppi & 0x0020) != 0)
                str += "6";
            else
                str += "-";
            if ((Gruppi & 0x0040) != 0)
                str += "7";
            else
                str += "-";
            if ((Gruppi & 0x0080) != 0)
                str += "8";
            else
                str += "-";
        }
        else
        {
            if ((Gruppi & 0x0002) != 0)
                str += "1";
            else
                str += "-";
            if ((Gruppi & 0x0004) != 0)
                str += "2";
            else
                str += "-";
            if ((Gruppi & 0x0008) != 0)
                str += "3";
            else
                str += "-";
            if ((Gruppi & 0x0010) != 0)
                str += "4";
            else
                str += "-";
            if ((Gruppi & 0x0020) != 0)
                str += "5";
            else
                str += "-";
            if ((Gruppi & 0x0040) != 0)
                str += "6";
            else
                str += "-";
            if ((Gruppi & 0x0080) != 0)
                str += "7";
            else
                str += "-";
            if ((Gruppi & 0x0100) != 0)
                str += "8";
            else
                str += "-";
        }

        return str;
    }
    /// <summary>
    /// Opens FrmSelezioneUscite on an output mask of the programming; a confirmed choice is stored
    /// at once and shown in the read-only text box.
    /// </summary>
    public static void SelezionaUscite(System.Windows.Controls.TextBox txt, ref byte uscite)
    {
        // DialogResult is nullable, so only an explicit true counts. Closing or cancelling the
        // dialog leaves both the mask and the text unchanged.
        FrmSelezioneUscite frm = new FrmSelezioneUscite(uscite);
        frm.ShowDialog();
        if (frm.DialogResult == true)
        {
            uscite = frm.Output;
            txt.Text = GetUsciteString(uscite);
        }
    }
    public static string GetUsciteString(int Uscite)
    {
        string str = "";
        // Eight positions: bit 0x01 shows as I, bit 0x02 as E, and bits 0x04 to 0x80 as outputs 1
        // to 6. Example: 0x05 gives 'I-1-----'. Higher bits are not shown.
        if ((Uscite & 0x0001) != 0)
            str += "I";
        else
            str += "-";
        if ((Uscite & 0x0002) != 0)
            str += "E";
        else
            str += "-";
        if ((Uscite & 0x0004) != 0)
            str += "1";
        else
            str += "-";
        if ((Uscite & 0x0008) != 0)
            str += "2";
        else
            str += "-";
        if ((Uscite & 0x0010) != 0)
            str += "3";
        else
            str += "-";
        if ((Uscite & 0x0020) != 0)
            str += "4";
        else
            str += "-";
        if ((Uscite & 0x0040) != 0)
            str += "5";
        else
            str += "-";
        if ((Uscite & 0x0080) != 0)
            str += "6";
        else
            str += "-";
        return str;
    }
    public static string GetUsciteRemString(int Uscite)
    {
        string str = "";
        // Sixteen positions, one per bit, and bit n shows as the hexadecimal digit n. Example:
        // 0x0101 gives '0-------8-------'.
        if ((Uscite & 0x0001) != 0)
            str += "0";
        else
            str += "-";
        if ((Uscite & 0x0002) != 0)
            str += "1";
        else
            str += "-";
        if ((Uscite & 0x0004) != 0)
            str += "2";
        else
            str += "-";
        if ((Uscite & 0x0008) != 0)
            str += "3";
        else
            str += "-";
        if ((Uscite & 0x0010) != 0)
            str += "4";
        else
            str += "-";
        if ((Uscite & 0x0020) != 0)
            str += "5";
        else
            str += "-";
        if ((Uscite & 0x0040) != 0)
            str += "6";
        else
            str += "-";
        if ((Uscite & 0x0080) != 0)
            str += "7";
        else
            str += "-";
        if ((Uscite & 0x0100) != 0)
            str += "8";
        else
            str += "-";
        if ((Uscite & 0x0200) != 0)
            str += "9";
        else
            str += "-";
        if ((Uscite & 0x0400) != 0)
            str += "A";
        else
            str += "-";
        if ((Uscite & 0x0800) != 0)
            str += "B";
        else
            str += "-";
        if ((Uscite & 0x1000) != 0)
            str += "C";
        else
            str += "-";
        if ((Uscite & 0x2000) != 0)
            str += "D";
        else
            str += "-";
        if ((Uscite & 0x4000) != 0)
            str += "E";
        else
            str += "-";
        if ((Uscite & 0x8000) != 0)
            str += "F";
        else
            str += "-";
        return str;
    }

    public static string GetGiorniString(int Giorni)
    {
        string str = "";
        // Seven positions for bits 0x01 to 0x40. Bits 0x02 and 0x04 both print 'M', so only the
        // position tells them apart. Bit 0x80 is not shown, so the 0xFF written by
        // ResetProgrammingToEasyMode reads 'LMMGVSD'.
        if ((Giorni & 0x01) != 0)
            str += "L";
        else
            str += "-";
        if ((Giorni & 0x002) != 0)
            str += "M";
        else
            str += "-";
        if ((Giorni & 0x004) != 0)
            str += "M";
        else
            str += "-";
        if ((Giorni & 0x008) != 0)
            str += "G";
        else
            str += "-";
        if ((Giorni & 0x0010) != 0)
            str += "V";
        else
            str += "-";
        if ((Giorni & 0x0020) != 0)
            str += "S";
        else
            str += "-";
        if ((Giorni & 0x0040) != 0)
            str += "D";
        else
            str += "-";
        return str;
    }
    #endregion

    #region ==================== CODE TEMPO/DATA =============================


    #endregion


    #region ===================== CHECK LIMITI PARAMETRI ==================================
    public static bool CheckValueLimits(int val, int min, int max)
    {
        // Both bounds are inclusive, so 0 and 255 pass for the range 0 to 255, as GetIpValue
        // relies on.
        if (val >= min && val <= max)
            return true;
        return false;
    }
    /// <summary>
    /// The text must be an integer in Int32 range. Input that IsNumeric accepts but that is not
    /// such an integer, such as a decimal number, returns false.
    /// </summary>
    public static bool CheckValueLimits(string val, int min, int max)
    {
        if (Microsoft.VisualBasic.Information.IsNumeric(val))
        {
            if (!int.TryParse(val, out int value))
                return false;
            if (value >= min && value <= max)
                return true;
            return false;
        }
        else
            return false;
    }
    public static bool CheckStringLength(string val, int maxLen, int minLen = 1)
    {
        // Both bounds are inclusive, and the default minLen of 1 rejects an empty string.
        if (val.Length >= minLen && val.Length <= maxLen)
            return true;
        return false;
    }
    public static string AdjustStringLength(string val, int maxLen, bool addNullChar = true)
    {
        // A string longer than maxLen is cut to maxLen - 1 characters, so with padding it ends in
        // exactly one '\0'. A string of exactly maxLen is left unchanged. Example with maxLen 16:
        // 20 characters become 15 plus one '\0', and 'Contatto C1' (11 characters) gets five
        // nulls. Without padding, a long string comes back one character short of maxLen.
        if (val.Length > maxLen)
            val = val.Substring(0, maxLen - 1);
        if (addNullChar)
            for (int i = val.Length; i < maxLen; i++)
                val += "\0";
        return val;
    }
    /// <summary>
    /// Overwrites line, channel and code options in Centrale.prog with fixed values for the
    /// simplified mode. Code numbers, channel devices and addresses, channel and line group masks,
    /// and channel and line names other than the C1 and C2 contact names keep their old values.
    /// Only the type bit and the profile choice survive from each code's old access level.
    /// </summary>
    public static void ResetProgrammingToEasyMode()
    {
        //azzero canali
        //azerro linee
        for (int i = 0; i < Centrale.MaxLineeFilari; i++)
        {
            Centrale.prog.PrgLineaAutoesclusione[i] = 0x06;
            Centrale.prog.PrgLineaInibizione[i] = 0x78;
            Centrale.prog.PrgLinePortType[i] = 0x00;
            Centrale.prog.PrgLineaNumeroImpulsi[i] = 0x00;
            Centrale.prog.PrgLineaIntegrazioneImpulsi[i] = 0x00;
            Centrale.prog.PrgLineaAttributi[i] = 0x20;
            Centrale.prog.PrgLineaAllarmeParziale[i] = 0x00;
            Centrale.prog.PrgLineaUscitaTamper[i] = 0x00;
            Centrale.prog.PrgLineaUscitaPreallarme[i] = 0x00;
            Centrale.prog.PrgLineaUscitaCortesia[i] = 0x00;
            Centrale.prog.PrgLineaUscitaParziale[i] = 0x00;
        }
        for (int i = 0; i < Centrale.MaxCanali; i++)
        {
            Centrale.prog.PrgCanaleAutoesclusione[i] = 0x06;
            Centrale.prog.PrgCanaleInibizione[i] = 0x78;
            Centrale.prog.PrgChannelPortType[i] = 0x00;
            Centrale.prog.PrgCanaleNumeroImpulsi[i] = 0x00;
            Centrale.prog.PrgCanaleIntegrazioneImpulsi[i] = 0x00;
            // AdjustStringLength pads the label to exactly 16 ASCII characters. SetChannelNameC1
            // needs that length because it always copies 16 bytes.
            SetChannelNameC1(i, AdjustStringLength("Contatto C1", 16));
            Centrale.prog.PrgCanaleAttributiC1[i] = 0x0000;
            Centrale.prog.PrgCanaleGruppiC1[i] = 0x0000;
            SetChannelNameC2(i, AdjustStringLength("Contatto C2", 16));
            Centrale.prog.PrgCanaleAttributiC2[i] = 0x0000;
            Centrale.prog.PrgCanaleGruppiC2[i] = 0x0000;
            Centrale.prog.PrgCanaleAttributi[i] = 0x00;
            Centrale.prog.PrgCanaleAttributiExt[i] = 0x0004;
            Centrale.prog.PrgCanaleAllarmeParziale[i] = 0x00;
            Centrale.prog.PrgCanaleUscitaTamper[i] = 0x00;
            Centrale.prog.PrgCanaleUscitaPreallarme[i] = 0x00;
            Centrale.prog.PrgCanaleUscitaCortesia[i] = 0x00;
            Centrale.prog.PrgCanaleUscitaParziale[i] = 0x00;
        }
        for (int i = 0; i < Centrale.MaxUtenti; i++)
        {

            Centrale.prog.PrgCodiceGruppiParziale1[i] = 0x00;
            Centrale.prog.PrgCodiceGruppiParziale2[i] = 0x00;
            Centrale.prog.PrgCodiceUscitaTastoParziale1[i] = 0x00;
            Centrale.prog.PrgCodiceUscitaTastoParziale2[i] = 0x00;
            Centrale.prog.PrgCodiceGiorniPermesso[i] = 0xFF;
            Centrale.prog.PrgCodiceGiorniBlocco[i] = 0x00;
            Centrale.prog.PrgCodiceAttivoDa[i] = 0x0000;
            Centrale.prog.PrgCodiceAttivoA[i] = 0x0000;
            Centrale.prog.PrgCodiceFlags[i] = 0x0000;
            //recupero la tipologia del codice
            uint TipologiaValue = 0x00;
            // Only the highest set type bit is kept, tested in the same order as TipoCodice. Every
            // other bit of the old level is lost once the new flags are written below.
            if ((Centrale.prog.PrgCodiceLivelloAccesso[i] & 0x80000000) != 0)
                TipologiaValue = 0x80000000;
            else if ((Centrale.prog.PrgCodiceLivelloAccesso[i] & 0x40000000) != 0)
                TipologiaValue = 0x40000000;
            else if ((Centrale.prog.PrgCodiceLivelloAccesso[i] & 0x20000000) != 0)
                TipologiaValue = 0x20000000;

            //modalità Facilitata
            byte modalitaUtente = 0;
            // The access bits select the new profile, and bit 0x04 takes priority over 0x08.
            // Example: an old level of 0x4000000C keeps type 0x40000000 and, with 0x04 set,
            // becomes 0x40002FFF. 0x20000008 becomes 0x200000BB, and 0x00000003 stays 0x00000003.
            if ((Centrale.prog.PrgCodiceLivelloAccesso[i] & 0x04) != 0)      //SUPER
                modalitaUtente = 255;
            else if ((Centrale.prog.PrgCodiceLivelloAccesso[i] & 0x08) != 0) //BASIC
                modalitaUtente = 1;
            else                                                             //STANDARD
                modalitaUtente = 0;


            // modalitaUtente 0 writes FlagsUtenteBasic, 1 writes FlagsUtenteStandard and 255
            // writes FlagsUtenteMaster. FlagsUtenteTecnico and FlagsUtenteInstallatore are not
            // used here.
            if (modalitaUtente == 0)    //UTENTE BASE -> Inserimento + Disattivazione
                Centrale.prog.PrgCodiceLivelloAccesso[i] = FlagsUtenteBasic | TipologiaValue;
            else if (modalitaUtente == 1)    //UTENTE STANDARD aggiunge = Esclusioni + ResetCassettone
                Centrale.prog.PrgCodiceLivelloAccesso[i] = FlagsUtenteStandard | TipologiaValue;
            else       //UTENTE SUPER -> Tutto
                Centrale.prog.PrgCodiceLivelloAccesso[i] = FlagsUtenteMaster | TipologiaValue;
        }//for
    }


    public static string GetStringOperatore(string OperatorCode)
    {
        // Exact string match on the operator code. A code with spaces, a different length or a
        // value not in the table gives 'OP. UNKNOWN'. Some names are reached from more than one
        // code.
        switch (OperatorCode)
        {
            case "22201":
                return "TIM";
            case "22202":
                return "Elsacom";
            case "22204":
                return "Intermatica";
            case "22205":
                return "Telespazio";
            case "22206":
            case "22210":
                return "Vodafone";
            case "22207":
                return "Kena Mobile";
            case "22208":
            case "22247":
                return "Fastweb";
            case "22230":
                return "RFI";
            case "22233":
                return "Poste Mobile";
            case "22234":
                return "BT Italia";
            case "22235":
                return "Lycamobile";
            case "22236":
                return "Digi Mobil";
            case "22237":
                return "WINDTRE";
            case "22238":
                return "LINKEM";
            case "22239":
                return "SMS Italia";
            case "22241":
                return "GO Internet";
            case "22243":
            case "22248":
                return "TIM";
            case "22249":
                return "Vianova";
            case "22250":
                return "Iliad";
            case "22253":
                return "COOP Voce";
            case "22254":
                return "Plintron";
            case "22256":
                return "Spusu";
            case "22277":
                return "IPSE 2000";
            case "22288":
            case "22299":
                return "WINDTRE";
            case "22298":
                return "BLU";
        }
        return "OP. UNKNOWN";
    }
    #endregion

    #region ==================== GET/SET EVENT STRINGS ==================================
    public static string GetChannelName(int chIndex)
    {
        // Channel names are 32-byte slots laid end to end, so channel n starts at byte 32 * n;
        // channel 3 covers bytes 96 to 127. The text is not trimmed, so padding nulls stay in the
        // result, and bytes above 0x7F decode as '?'.
        int Len = 32;   //32
        int start = Len * chIndex;
        return Encoding.ASCII.GetString(Centrale.prog.PrgCanaleNome, start, Len);
    }
    public static string GetChannelNameC1(int chIndex)
    {
        byte[] Res = new byte[16];
        for (int i = 0; i < 16; i++)
            Res[i] = Centrale.prog.PrgCanaleNomeC1[chIndex, i];
        return Encoding.ASCII.GetString(Res);
    }
    public static string GetChannelNameC2(int chIndex)
    {
        byte[] Res = new byte[16];
        for (int i = 0; i < 16; i++)
            Res[i] = Centrale.prog.PrgCanaleNomeC2[chIndex, i];
        return Encoding.ASCII.GetString(Res);
    }
    public static void SetChannelName(int ChIndex, string Value)
    {
        int LenctStrings = 32;   //32
        int ChSize = LenctStrings * ChIndex;
        // Encoding.ASCII turns each character outside ASCII into one '?', so the byte count equals
        // the string length. The copy always writes 32 bytes, so Value needs at least 32
        // characters; pad it first, for example with AdjustStringLength(name, 32). Characters
        // after the 32nd are dropped.
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);

        for (int i = 0; i < LenctStrings; i++)
            Centrale.prog.PrgCanaleNome[ChSize + i] = Buffer[i];
    }
    public static void SetChannelNameC1(int ChIndex, string Value)
    {
        // Copies exactly 16 bytes, so Value needs at least 16 characters.
        // ResetProgrammingToEasyMode pads with AdjustStringLength before calling.
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        for (int i = 0; i < 16; i++)
            Centrale.prog.PrgCanaleNomeC1[ChIndex, i] = Buffer[i];
    }
    public static void SetChannelNameC2(int ChIndex, string Value)
    {
        // Same 16-byte rule as SetChannelNameC1, applied to the C2 table.
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        for (int i = 0; i < 16; i++)
            Centrale.prog.PrgCanaleNomeC2[ChIndex, i] = Buffer[i];
    }
    public static int GetIndexCanaleLibero()
    {
        // A channel is free when its device byte is 0. The first NumIplus * 10 channels are
        // skipped, as in GetNumCanaliOccupati. Returns -1 when every channel from there up to
        // MaxCanali is taken.
        for (int i = Centrale.head.NumIplus * 10; i < Centrale.MaxCanali; i++)
        {
            if (Centrale.prog.PrgCanaleDispositivo[i] == 0x00)
                return i;
        }
        return -1;
    }
    public static int GetIndexCanaleLibero(int startIndex)
    {
        // Searches upward from startIndex first, then downward to FirstIndex + 1, so any free slot
        // above the start wins over one below it. Example: FirstIndex 10, start 30, every channel
        // from 30 up taken and 25 free; the upward pass finds nothing and the downward pass
        // returns 25. A start of MaxCanali or more gives -1 immediately, and a start below
        // FirstIndex is raised to FirstIndex.
        if (startIndex >= Centrale.MaxCanali)
            return -1;
        int FirstIndex = Centrale.head.NumIplus * 10;
        if (startIndex < FirstIndex)
            startIndex = FirstIndex;
        // Reached only when FirstIndex itself is at or past MaxCanali. Both loops then run zero
        // times and the result is -1.
        if (startIndex >= Centrale.MaxCanali)
            startIndex = FirstIndex;

        for (int i = startIndex; i < Centrale.MaxCanali; i++)
        {
            if (Centrale.prog.PrgCanaleDispositivo[i] == 0x00)
                return i;
        }
        for (int i = startIndex; i > FirstIndex; i--)
        {
            if (Centrale.prog.PrgCanaleDispositivo[i] == 0x00)
                return i;
        }
        return -1;
    }

    public static int GetChannelIndexByRsDeviceAddress(int RsAddress)
    {
        // Returns the first channel at or above NumIplus * 10 that has this address. An address of
        // 0 matches the first channel whose address is still 0, which is what
        // ProgrammazioneDefault expects of every channel.
        for (int i = Centrale.head.NumIplus * 10; i < Centrale.MaxCanali; i++)
        {
            if (Centrale.prog.PrgCanaleIndirizzo[i] == RsAddress)
                return i;
        }
        return -1;
    }
    public static string GetOutputName(int outIndex)
    {
        try
        {
            // -1 stands for no output and shows '-'. Any other index outside the table throws
            // inside the try and also shows '-'. Names are 24-byte rows and are returned with
            // their padding.
            if (outIndex == -1)
                return "-";
            int Len = 24;
            byte[] buffer = new byte[Len];
            for (int i = 0; i < Len; i++)
                buffer[i] = Centrale.prog.PrgOutputNames[outIndex, i];
            return Encoding.ASCII.GetString(buffer);
        }
        catch (Exception)
        {
            return "-";
        }
    }
    public static string GetRemOutputString(int RemIndex)
    {
        try
        {
            // Only indexes 0 to 15 are looked up. -1 and values above 15 give '-', and other
            // negatives throw and are caught with the same result. An unregistered slot shows its
            // own 1-based number. A registered slot shows the model name with '_' turned into
            // spaces, followed by its stored output plus one. Example: type 75 (REM_2M_WLINK) with
            // output 1 gives 'REM 2M WLINK - Uscita 2'.
            if (RemIndex == -1)
                return "-";
            if (RemIndex > 15)
                return "-";
            enumPeriferiche modello = (enumPeriferiche)Centrale.prog.PrgRemWlinkTipo[RemIndex];
            if (modello == enumPeriferiche.NON_REGISTRATO)
                return ("Uscita " + (RemIndex + 1));
            return (modello.ToString().Replace("_", " ") + " - Uscita " + (Centrale.prog.PrgRemWlinkOut[RemIndex] + 1));
        }
        catch (Exception)
        {
            return "-";
        }
    }
    public static void SetOutputName(int OutIndex, string Value)
    {
        int Len = 24;
        // Same pattern as SetChannelName with 24-byte rows. Value needs at least 24 characters,
        // and anything beyond is dropped.
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);

        for (int i = 0; i < Len; i++)
            Centrale.prog.PrgOutputNames[OutIndex, i] = Buffer[i];
    }
    public static int GetIndexLineaLibero()
    {
        // Lines use their group mask as the free marker, not a device byte. A line with no group
        // counts as free even if it still has a name or other settings.
        for (int i = 0; i < Centrale.MaxLineeFilari; i++)
        {
            if (Centrale.prog.PrgLineaGruppi[i] == 0x00)
                return i;
        }
        return -1;
    }
    public static string GetLineaName(int ioIndex)
    {
        // Indexes past the line table return the number itself as text, so event texts can still
        // show a raw value. Trim runs before nulls are removed and does not treat '\0' as white
        // space, so 'Porta ' followed by nulls comes back with its trailing space. A negative
        // index makes GetString throw.
        if (ioIndex >= Centrale.MaxLineeFilari)
            return Convert.ToString(ioIndex);
        int Len = 32;   //32
        int start = Len * ioIndex;
        return Encoding.ASCII.GetString(Centrale.prog.PrgLineaNome, start, Len).Trim().Replace("\0", "");
    }
    public static void SetLineName(int IoIndex, string Value)
    {
        int Len = 32;   //32
        // 32-byte slots, as in GetLineaName. Value needs at least 32 characters.
        int Addr = Len * IoIndex;
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        for (int i = 0; i < Len; i++)
            Centrale.prog.PrgLineaNome[Addr + i] = Buffer[i];
    }
    public static int GetIndexCodiceLibero()
    {
        for (int i = 0; i < Centrale.MaxUtenti; i++)
        {
            // 0xFFFFFFFF marks an empty code slot; it is the same value GetCodiceFromString
            // returns for an empty string.
            if (Centrale.prog.PrgCodiceNumero[i] == 0xFFFFFFFF)
                return i;
        }
        return -1;
    }
    public static string GetCodiceName(int codeIndex)
    {
        int Len = 16;   //16
        // 16-byte slots in a flat buffer, so code n starts at byte 16 * n. The padding is kept in
        // the result.
        int start = Len * codeIndex;
        return Encoding.ASCII.GetString(Centrale.prog.PrgCodiceNome, start, Len);
    }
    public static void SetCodiceName(int codeIndex, string Value)
    {
        int Len = 16;   //16
        int Addr = Len * codeIndex;
        // Value needs at least 16 characters, and extra characters are dropped.
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        for (int i = 0; i < Len; i++)
            Centrale.prog.PrgCodiceNome[Addr + i] = Buffer[i];
    }
    public static string GetCodiceAbilitazioniString(uint val)
    {
        string res = "";
        // Fourteen positions for bits 0x01 to 0x2000, letters A to N; higher bits are not shown.
        // Example: 0x2001 gives 'A' followed by twelve dashes and 'N'.
        if ((val & 0x01) != 0) res += "A"; else res += "-";
        if ((val & 0x02) != 0) res += "B"; else res += "-";
        if ((val & 0x04) != 0) res += "C"; else res += "-";
        if ((val & 0x08) != 0) res += "D"; else res += "-";
        if ((val & 0x10) != 0) res += "E"; else res += "-";
        if ((val & 0x20) != 0) res += "F"; else res += "-";
        if ((val & 0x40) != 0) res += "G"; else res += "-";
        if ((val & 0x80) != 0) res += "H"; else res += "-";
        if ((val & 0x100) != 0) res += "I"; else res += "-";
        if ((val & 0x200) != 0) res += "J"; else res += "-";
        if ((val & 0x400) != 0) res += "K"; else res += "-";
        if ((val & 0x800) != 0) res += "L"; else res += "-";
        if ((val & 0x1000) != 0) res += "M"; else res += "-";
        if ((val & 0x2000) != 0) res += "N"; else res += "-";
        return res;
    }
    public static string GetStringOrario(ushort Tempo)
    {
        string str = "--:--";
        // Tempo counts minutes from midnight. Values above 1440 give '--:--', but 1440 itself
        // passes and prints '24:00'. Example: 605 gives '10:05'.
        if (Tempo > (60 * 24))
            return str;
        int hh = Tempo / 60;
        int mm = Tempo % 60;
        string hhStr, mmStr;
        hhStr = Convert.ToString(hh);
        if (hh < 10)
            hhStr = "0" + hhStr;
        mmStr = Convert.ToString(mm);
        if (mm < 10)
            mmStr = "0" + mmStr;
        str = hhStr + ":" + mmStr;
        return str;
    }
    public static string GetGroupName(int groupIndex)
    {
        int Len = 32;
        byte[] buffer = new byte[Len];
        for (int i = 0; i < Len; i++)
            buffer[i] = Centrale.prog.PrgNomiGruppi[i + Len * groupIndex];
        return Encoding.ASCII.GetString(buffer);
    }
    public static void SetGroupName(int GroupIndex, string Value)
    {
        int Len = 32;
        int Addr = Len * GroupIndex;
        // Value needs at least 32 characters, and anything beyond is dropped.
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        for (int i = 0; i < Len; i++)
            Centrale.prog.PrgNomiGruppi[Addr + i] = Buffer[i];
    }
    public static int GetIndexAndLibero(int groupIndex)
    {
        // Each group owns 16 consecutive slots in PrgAndGruppi, so group 2 uses slots 32 to 47.
        // The returned index counts from the start of the whole array, not from the start of the
        // group. A slot holding 0 is free, and -1 means all 16 are used.
        int startIndex = groupIndex * 16;
        for (int i = 0; i < 16; i++)
        {
            if (Centrale.prog.PrgAndGruppi[i + startIndex] == 0x00)
                return i + startIndex;
        }
        return -1;
    }
    public static bool GetLineaAndPresente(int groupIndex, byte LineValue)
    {
        // Searches the same 16 slots. Passing 0 returns true whenever the group has a free slot.
        int startIndex = groupIndex * 16;
        for (int i = 0; i < 16; i++)
        {
            if (Centrale.prog.PrgAndGruppi[i + startIndex] == LineValue)
                return true;
        }
        return false;
    }
    public static string GetNomeNumeroTelefonico(int indexNumero)
    {
        string Nome = "";
        for (int i = 0; i < 16; i++)
            Nome += ((char)Centrale.prog.PrgCommNomiNumeriTelefonici[i + indexNumero * 16]).ToString();
        return Nome;
    }
    public static void SetNomeNumeroTelefonico(int indexNumero, string value)
    {
        byte[] buffer = new byte[16];
        // The fixed 16-byte buffer is always copied whole. Bytes the helper leaves unwritten stay
        // 0, so the old name is fully overwritten.
        Utils.StringToBytes(ref buffer, 0, value);
        for (int i = 0; i < 16; i++)
            Centrale.prog.PrgCommNomiNumeriTelefonici[i + indexNumero * 16] = buffer[i];
    }
    public static string GetNumeroTelefonico(int indexNumero)
    {
        // Numbers are packed into 10-byte slots, so number n starts at byte 10 * n.
        byte[] buffer = new byte[10];
        for (int i = 0; i < 10; i++)
            buffer[i] = Centrale.prog.PrgCommNumeriTelefonici[i + indexNumero * 10];
        return ConvertiNumeroTelefonicoInStringa(buffer);
    }
    public static int GetNumeroTelefonicoLibero()
    {
        // Scans a fixed 16 slots and treats a number that decodes as '-', meaning its first two
        // bytes are 0xFF, as free.
        for (int j = 0; j < 16; j++)
        {
            byte[] buffer = new byte[10];
            for (int i = 0; i < 10; i++)
                buffer[i] = Centrale.prog.PrgCommNumeriTelefonici[i + j * 10];
            if (ConvertiNumeroTelefonicoInStringa(buffer) == "-")
                return j;
        }
        return -1;
    }
    public static string ConvertiNumeroTelefonicoInStringa(byte[] buffer)
    {
        //converte i numeri memorizzati in stringa
        string Numero = "";
        // Three layouts share the 10-byte slot: two leading 0xFF bytes mean no number, a first
        // byte of 0xEE means an IP address, and anything else is packed decimal digits. The 0xFF
        // test runs first, so a slot starting 0xFF 0xFF is empty whatever follows.
        if (buffer[0] == 0xFF & buffer[1] == 0xFF)
        {
            //numero assente
            Numero = "-";
        }
        else if (buffer[0] == 0xEE)
        {
            //numero ip
            Numero = "IP ";
            // Bytes 1 to 6 carry twelve digits, low nibble before high nibble, three digits per
            // part, with a dot after every third digit. Example: bytes 0x91, 0x12 and 0x86 start
            // the text 'IP 192.168'.
            Numero += System.Convert.ToString(buffer[1] & 0x0F);
            Numero += System.Convert.ToString(buffer[1] >> 4);
            Numero += System.Convert.ToString(buffer[2] & 0x0F);
            Numero += ".";
            Numero += System.Convert.ToString(buffer[2] >> 4);
            Numero += System.Convert.ToString(buffer[3] & 0x0F);
            Numero += System.Convert.ToString(buffer[3] >> 4);
            Numero += ".";
            Numero += System.Convert.ToString(buffer[4] & 0x0F);
            Numero += System.Convert.ToString(buffer[4] >> 4);
            Numero += System.Convert.ToString(buffer[5] & 0x0F);
            Numero += ".";
            Numero += System.Convert.ToString(buffer[5] >> 4);
            Numero += System.Convert.ToString(buffer[6] & 0x0F);
            Numero += System.Convert.ToString(buffer[6] >> 4);
        }
        else
        {
            //numero telefonico
            byte pos = 0;
            byte Byte = 0;
            // Digits are read low nibble first, and reading stops at the first 0xF nibble; all 20
            // nibbles are read when none is 0xF. Example: 0x21 0x43 0xF5 gives '12345'. Nibble
            // values 10 to 14 come out as the characters that follow '9'.
            for (pos = 0; pos <= 9; pos++)
            {
                Byte = System.Convert.ToByte((buffer[pos] & 0x0F));
                if (Byte == 0x0F)
                    break;
                Numero += ((char)(Byte + 48)).ToString();
                Byte = System.Convert.ToByte(buffer[pos] >> 4);
                if (Byte == 0x0F)
                    break;
                Numero += ((char)(Byte + 48)).ToString();
            }
        }
        return Numero;
    }
    public static void SetNumeroTelefonico(int indexNumero, string Numero)
    {
        //controllo lunghezza numero
        byte[] buffer = new byte[10];
        // Encodes the string into a 10-byte buffer and copies the whole buffer into slot
        // indexNumero.
        ConvertiNumeroTelefonicoInBuffer(Numero, ref buffer);
        for (int i = 0; i < 10; i++)
            Centrale.prog.PrgCommNumeriTelefonici[i + indexNumero * 10] = buffer[i];
    }
    public static void ConvertiNumeroTelefonicoInBuffer(string Numero, ref byte[] buffer)
    {
        //converte la stringa in buffer - codice spostato da filelib_hyper
        //populate the number to dial
        byte[] Bytes = new byte[21];
        byte pos, TheByte;
        // Nibble staging area: positions 0 to 19 start at 0xF, the end marker the decoder stops
        // on, so any position not filled with a digit ends the number there.
        for (pos = 0; pos <= 19; pos++)      //null charachter
            Bytes[pos] = 15;

        int LenN = Numero.Length;
        // A string of 0 or 1 characters is stored as all 0xFF, the layout the decoder reads as no
        // number.
        if (LenN <= 1)
        {
            for (TheByte = 0; TheByte <= 9; TheByte++)
                buffer[TheByte] = 255;
            return;
        }
        // At most 20 digits fit in 10 bytes, so longer input is cut to 20 characters.
        if (LenN > 20)
            LenN = 20;

        if (LenN == 18 & Numero.ToCharArray()[0] == 'I' & Numero.ToCharArray()[1] == 'P')
        {
            Bytes[0] = 0xE;
            Bytes[1] = 0xE;
            Bytes[2] = (byte)(Numero.ToCharArray()[3] - '0');
            Bytes[3] = (byte)(Numero.ToCharArray()[4] - '0');
            Bytes[4] = (byte)(Numero.ToCharArray()[5] - '0');
            Bytes[5] = (byte)(Numero.ToCharArray()[7] - '0');
            Bytes[6] = (byte)(Numero.ToCharArray()[8] - '0');
            Bytes[7] = (byte)(Numero.ToCharArray()[9] - '0');
            Bytes[8] = (byte)(Numero.ToCharArray()[11] - '0');
            Bytes[9] = (byte)(Numero.ToCharArray()[12] - '0');
            Bytes[10] = (byte)(Numero.ToCharArray()[13] - '0');
            Bytes[11] = (byte)(Numero.ToCharArray()[15] - '0');
            Bytes[12] = (byte)(Numero.ToCharArray()[16] - '0');
            Bytes[13] = (byte)(Numero.ToCharArray()[17] - '0');
        }
        else
        {
            // Digits keep their position in the string. Any other character, such as a space or
            // '+', leaves 0xF at its position, which ends the number when it is read back: '12 34'
            // is stored and later read as '12'.
            for (pos = 0; pos <= LenN - 1; pos++)
            {
                TheByte = (byte)Numero.ToCharArray()[pos] ;
                if (TheByte >= '0' & TheByte <= '9')
                    Bytes[pos] = (byte)(TheByte - '0');
            }
        }

        // Packs two nibbles per byte, the even position in the low nibble and the odd position in
        // the high nibble. Example: '12345' gives 0x21, 0x43, 0xF5, followed by 0xFF bytes.
        for (pos = 0; pos <= 9; pos++)
            buffer[(pos)] = (byte)((Bytes[(pos * 2) + 1] << 4) | Bytes[pos * 2]);
    }

    public static string GetProtocolloChiamata(int value)
    {
        // Values 0 to 6 have labels, with 5 listed after 6; any other value shows '-'.
        switch (value)
        {
            case 0:
                return "VOCALE";
            case 1:
                return "SMS";
            case 2:
                return "VOCALE + SMS";
            case 3:
                return "TCP-IP";
            case 4:
                return "CONTACT ID";
            case 6:
                return "CONTACT ID TCP-IP";
            case 5:
                return "CONTACT ID UDP";
        }
        return "-";
    }
    public static string GetMotiviChiamata(int value)
    {
        string str = "";
        // Six positions for bits 0x01 to 0x20, letters A to F, the same layout as the event masks
        // in the contact classes above.
        if ((value & 0x01) != 0)
            str += "A";
        else
            str += "-";
        if ((value & 0x02) != 0)
            str += "B";
        else
            str += "-";
        if ((value & 0x04) != 0)
            str += "C";
        else
            str += "-";
        if ((value & 0x08) != 0)
            str += "D";
        else
            str += "-";
        if ((value & 0x10) != 0)
            str += "E";
        else
            str += "-";
        if ((value & 0x20) != 0)
            str += "F";
        else
            str += "-";
        return str;
    }

    public static string GetTerminalName(int Index)
    {
        // 24-byte rows of a two-dimensional table, returned with their padding.
        int Len = 24;
        byte[] buffer = new byte[Len];
        for (int i = 0; i < Len; i++)
            buffer[i] = Centrale.prog.PrgTerminalNames[Index, i];
        return Encoding.ASCII.GetString(buffer);
    }
    public static void SetTerminalName(int Index, string Name)
    {
        int Len = 24;
        byte[] Buffer = new byte[Len];
        // The 24-byte buffer is always copied whole, so bytes the helper leaves unwritten clear
        // the rest of the row to 0.
        Utils.StringToBytes(ref Buffer, 0, Name);
        for (int i = 0; i < Len; i++)
            Centrale.prog.PrgTerminalNames[Index, i] = Buffer[i];
    }

    /// <summary>
    /// Same 24-byte row layout as GetTerminalName, applied to the Wlink terminal table.
    /// </summary>
    public static string GetWlinkTerminalName(int Index)
    {
        int Len = 24;
        byte[] buffer = new byte[Len];
        for (int i = 0; i < Len; i++)
            buffer[i] = Centrale.prog.PrgWlinkTerminalNames[Index, i];
        return Encoding.ASCII.GetString(buffer);
    }
    public static void SetWlinkTerminalName(int Index, string Name)
    {
        int Len = 24;
        byte[] Buffer = new byte[Len];
        Utils.StringToBytes(ref Buffer, 0, Name);
        for (int i = 0; i < Len; i++)
            Centrale.prog.PrgWlinkTerminalNames[Index, i] = Buffer[i];
    }
    public static int GetIndexWlinkTerminalLibero()
    {
        // Type 0 marks a free slot. The bound here is MaxTerminaliWlink, while
        // GetNumTerminaliWlink counts a fixed 16.
        for (int i = 0; i < Centrale.MaxTerminaliWlink; i++)
        {
            if (Centrale.prog.PrgWlinkTerminaliTipo[i] == 0)
                return i;
        }
        return -1;
    }
    public static string GetIplusName(int index)
    {
        int Len = 24;
        byte[] buffer = new byte[Len];
        for (int i = 0; i < Len; i++)
            buffer[i] = Centrale.prog.PrgIplusNames[index, i];
        return Encoding.ASCII.GetString(buffer);
    }
    /// <summary>
    /// Same 24-byte buffer pattern as the terminal name setters.
    /// </summary>
    public static void SetIplusName(int index, string Name)
    {
        int Len = 24;
        byte[] Buffer = new byte[Len];
        Utils.StringToBytes(ref Buffer, 0, Name);
        for (int i = 0; i < Len; i++)
            Centrale.prog.PrgIplusNames[index, i] = Buffer[i];
    }

    /// <summary>
    /// RS siren names and Wlink siren names are kept in separate 24-byte tables with the same
    /// layout.
    /// </summary>
    public static string GetSirenName(int Index)
    {
        int Len = 24;
        byte[] buffer = new byte[Len];
        for (int i = 0; i < Len; i++)
            buffer[i] = Centrale.prog.PrgRsSirenNames[Index, i];
        return Encoding.ASCII.GetString(buffer);
    }
    public static void SetSirenName(int Index, string Name)
    {
        int Len = 24;
        byte[] Buffer = new byte[Len];
        Utils.StringToBytes(ref Buffer, 0, Name);
        for (int i = 0; i < Len; i++)
            Centrale.prog.PrgRsSirenNames[Index, i] = Buffer[i];
    }
    public static string GetWlinkSirenName(int Index)
    {
        int Len = 24;
        byte[] buffer = new byte[Len];
        for (int i = 0; i < Len; i++)
            buffer[i] = Centrale.prog.PrgWlinkSirenNames[Index, i];
        return Encoding.ASCII.GetString(buffer);
    }
    public static void SetWlinkSirenName(int Index, string Name)
    {
        int Len = 24;
        byte[] Buffer = new byte[Len];
        Utils.StringToBytes(ref Buffer, 0, Name);
        for (int i = 0; i < Len; i++)
            Centrale.prog.PrgWlinkSirenNames[Index, i] = Buffer[i];
    }
    public static int GetIndexWlinkSirenLibero()
    {
        // Type 0, EnumWlinkTipi.DISABILITATO, marks a free slot. The first free slot is returned,
        // or -1 when all MaxSireneWlink slots are used.
        for (int i = 0; i < Centrale.MaxSireneWlink; i++)
        {
            if (Centrale.prog.PrgWlinkSireneTipo[i] == 0)
                return i;
        }
        return -1;
    }

    public static string ConvertiMinutiSettimanaliInStringaGiornoOra(uint minuti_settimanali)
    {
        string retval;
        byte Giorno = 0;
        byte Hour = 0;
        byte Min = 0;
        char[] str = new char[3];
        // Minutes count from the start of the week: the day is minutes / 1440, and the hour and
        // minute come from the remainder. Example: 2000 gives day 1 and a remainder of 560, so
        // 'Martedì 09:20'.
        Giorno = (byte)(minuti_settimanali / (60 * 24));
        minuti_settimanali %= (60 * 24);
        Hour = (byte)(minuti_settimanali / 60);
        Min = (byte)(minuti_settimanali % 60);
        // Day 0 maps to the first name. Day 6 and anything higher, including values past one week,
        // print the last name.
        switch (Giorno)
        {
            case 0:
                retval = ("Lunedì ");
                break;
            case 1:
                retval = ("Martedì ");
                break;
            case 2:
                retval = ("Mercoledì ");
                break;
            case 3:
                retval = ("Giovedì ");
                break;
            case 4:
                retval = ("Venerdì ");
                break;
            case 5:
                retval = ("Sabato ");
                break;
            default:
                retval = ("Domenica ");
                break;
        }

        retval += Hour.ToString().PadLeft(2, '0') + ":" + Min.ToString().PadLeft(2, '0');

        return retval;
    }
    /// <summary>
    /// Turns an event code and its detail value into text and a family. Depending on the code,
    /// Event1 is used as a code, channel or line index for a name lookup, as a group mask, as a
    /// 0-based device number shown plus one, or as a raw number.
    /// </summary>
    public static EventParseStruct setiMXEventStringWithEventCode(int EventCode, int Event1 = -1)
    {
        string eventString = "";
        int eventFamily = 0;

        string nCodName = "-";
        string nChanName = "-";
        string nIoName = "-";
        string gName = "--------";
        string tmpStr = "";

        // Event1 must be -1 or non-negative. These lookups run before the try block, so a negative
        // index that reaches GetCodiceName or GetChannelName throws out of the method. Each name
        // is fetched only when Event1 lies inside that table; otherwise it stays '-'.
        if (Event1 != -1)
        {

            if (Event1 < Centrale.MaxUtenti)
                nCodName = GetCodiceName(Event1);
            if (Event1 < Centrale.MaxCanali)
                nChanName = GetChannelName(Event1);
            if (Event1 < Centrale.MaxLineeFilari)
                nIoName = GetLineaName(Event1);
            if (Event1 < 8)
                GetGroupName(Event1);
            // The group text is built for any Event1 from 0 to 255, using the unshifted layout, so
            // 0x05 reads '1-3-----'.
            if (Event1 >= 0 && Event1 <= 0xff)
                gName = GetGruppiString((uint)Event1, false);
        }
        try
        {
            // Case order does not matter to the switch, which is why codes 56 and 67 can sit at
            // the end. Code and channel names fetched above are not trimmed, so their padding
            // appears in the text.
            switch (EventCode)
            {
                case 1:
                    eventString = "Variazione stato: " + nCodName;
                    eventFamily = EVT_SYSTEM_STATE;
                    break;

                case 2:
                    eventString = "Variazione stato da App: " + nCodName;
                    eventFamily = EVT_SYSTEM_STATE;
                    break;

                case 3:
                    eventString = "Variazione stato da comunicatore:" + nCodName;
                    eventFamily = EVT_SYSTEM_STATE;
                    break;
                //###########################################################################################
                case 4:
                    eventString = "Allarme canale:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 5:
                    eventString = "Allarme canale in prova:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 6:
                    eventString = "Allarme tamper canale:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 7:
                    eventString = "Allarme tamper canale in prova:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 8:
                    eventString = "Impulso AND canale:" + nChanName;
                    eventFamily = EVT_VARIOUS;
                    break;
                //###########################################################################################
                case 9:
                    eventString = "Allarme linea:" + nIoName;
                    eventFamily = EVT_ALARM;

                    break;
                case 10:
                    eventString = "Allarme linea in prova:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;

                case 11:
                    eventString = "Codice errato";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 12:
                    eventString = "Codice errato da App";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 13:
                    eventString = "Codice errato da comunicatore";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 14:
                    eventString = "Allarme codice";
                    eventFamily = EVT_ALARM;
                    break;

                case 15:
                    eventString = "Allarme tamper periferiche";
                    eventFamily = EVT_ALARM;
                    break;

                //###########################################################################################
                case 16:
                    eventString = "Assenza rete";
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 17:
                    eventString = "Ritorno rete";
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 18:
                    // Event1 is in tenths of a volt: 123 prints as '12.30 V', using the current
                    // culture's decimal separator.
                    eventString = "Insufficienza batterie: " + ((double)(Event1 / 10.0)).ToString(".00") + " V";
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 19:
                    eventString = "Sufficienza batterie: " + ((double)(Event1 / 10.0)).ToString(".00") + " V";
                    eventFamily = EVT_TECHNICALS;
                    break;

                //###########################################################################################
                case 20:
                    // For codes 20 to 22, Event1 is printed as a number rather than looked up as a
                    // code name.
                    eventString = "Digitazione codice: " + Event1.ToString();
                    eventFamily = EVT_USER;
                    break;

                case 21:
                    eventString = "Digitazione codice da App: " + Event1.ToString();
                    eventFamily = EVT_USER;
                    break;

                case 22:
                    eventString = "Digitazione codice da comunicatore: " + Event1.ToString();
                    eventFamily = EVT_USER;
                    break;

                case 23:
                    eventString = "Variazione stato da timer";
                    eventFamily = EVT_SYSTEM_STATE;
                    break;

                case 24:
                    eventString = "Allarme tamper centrale";
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 25:
                    eventString = "Variazione gruppi automatici";
                    eventFamily = EVT_SYSTEM_STATE;
                    break;

                case 26:
                    eventString = "Autoriattivazione gruppi";
                    eventFamily = EVT_SYSTEM_STATE;
                    break;

                case 27:
                    eventString = "Codice fuori orario:" + nCodName;
                    eventFamily = EVT_USER;
                    break;

                case 28:
                    eventString = "Codice fuori orario da App:" + nCodName;
                    eventFamily = EVT_USER;
                    break;

                case 29:
                    eventString = "Codice fuori orario da comunicatore:" + nCodName;
                    eventFamily = EVT_USER;
                    break;
                //###########################################################################################
                case 30:
                    eventString = "Allarme gruppo";
                    eventFamily = EVT_ALARM;
                    break;

                case 31:
                    eventString = "Impostazione ora legale";
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 32:
                    eventString = "Digitazione codice programmazione:" + nCodName;
                    eventFamily = EVT_PROGRAMMING;
                    break;

                case 33:
                    eventString = "Reset programmazione";
                    eventFamily = EVT_PROGRAMMING;
                    break;

                case 34:
                    eventString = "Variazione programmazione da comunicatore";
                    eventFamily = EVT_PROGRAMMING;
                    break;
                //###########################################################################################
                case 35:
                    eventString = "Inizio telecollegamento comunicatore";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 36:
                    eventString = "Fine telecollegamento comunicatore";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 37:
                    eventString = "Variazione programmazione da PC";
                    eventFamily = EVT_PROGRAMMING;
                    break;

                case 38:
                    eventString = "Digitazione codice esclusioni:" + nCodName;
                    eventFamily = EVT_USER;
                    break;

                //###########################################################################################
                case 39:
                    eventString = "Digitazione codice esclusioni da App:" + nCodName;
                    eventFamily = EVT_USER;
                    break;

                case 40:
                    eventString = "Digitazione codice esclusioni da comunicatore:" + nCodName;
                    eventFamily = EVT_USER;
                    break;

                case 41:
                    eventString = "Chiamata eventi fallita";
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 42:
                    eventString = "Tacitazione allarme:" + nCodName;
                    eventFamily = EVT_VARIOUS;
                    break;
                //###########################################################################################
                case 43:
                    eventString = "Tacitazione allarme da App:" + nCodName;
                    eventFamily = EVT_VARIOUS;
                    break;

                case 44:
                    eventString = "Tacitazione allarme da comunicatore:" + nCodName;
                    eventFamily = EVT_VARIOUS;
                    break;

                case 45:
                    eventString = "Sopravvivenza comunicatore";
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 46:
                    eventString = "Chiamata rapina";
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 47:
                    eventString = "Avviso prepagata comunicatore";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 48:
                    eventString = "Assenza segnale comunicatore";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 49:
                    eventString = "Guasto comunicatore: " + Event1.ToString();
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 50:
                    eventString = "Batteria bassa canale: " + nChanName;
                    eventFamily = EVT_DETECTOR;
                    break;
                //###########################################################################################
                case 51:
                    eventString = "Mancata supervisione canale: " + nChanName;
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 52:
                    eventString = "Codice falso radio";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 53:
                    eventString = "Mascheramento radio: " + Event1.ToString();
                    eventFamily = EVT_VARIOUS;
                    break;

                case 54:
                    eventString = "Evento panico radio: " + Event1.ToString();
                    eventFamily = EVT_VARIOUS;
                    break;
                //###########################################################################################
                case 55:
                    eventString = "Inizializzazione";
                    eventFamily = EVT_DEBUG;
                    break;

                case 57:
                    eventString = "Attivazione rapida";
                    eventFamily = EVT_SYSTEM_STATE;
                    break;

                case 58:
                    eventString = "Nuovo stato sistema: " + gName;
                    eventFamily = EVT_SYSTEM_STATE;
                    break;

                case 59:
                    eventString = "Cancellazione memoria";
                    eventFamily = EVT_DEBUG;
                    break;
                //###########################################################################################
                case 60:
                    eventString = "Scadenza sim prepagata";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 61:
                    eventString = "Assenza operatore";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 62:
                    eventString = "Impostazione ora solare";
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 63:
                    eventString = "Timeout supervisione telesound";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 64:
                    eventString = "Batteria bassa telesound";
                    eventFamily = EVT_VARIOUS;
                    break;
                //###########################################################################################
                case 65:
                    eventString = "Reset";
                    eventFamily = EVT_DEBUG;
                    break;

                case 66:
                    switch (Event1)
                    {
                        case 1:
                            eventString = "Power up sistema";
                            break;
                        case 2:
                            eventString = "Watchdog reset";
                            break;
                        case 3:
                            eventString = "Software reset";
                            break;
                        case 4:
                            eventString = "Independent whatchdog reset";
                            break;
                        case 5:
                            eventString = "Window whatchdog reset";
                            break;
                        case 6:
                            eventString = "Low power reset";
                            break;
                        default:
                            eventString = "Reset sistema";
                            break;
                    }
                    eventFamily = EVT_DEBUG;
                    break;
                //###########################################################################################
                case 68:
                    eventString = "Allarme tamper linea:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;

                case 69:
                    eventString = "Allarme tamper linea in prova:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;

                case 70:
                    eventString = "Allarme cortocircuito linea:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;

                case 71:
                    eventString = "Allarme cortocircuito linea in prova:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 72:
                    eventString = "Impulso AND linea:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;

                case 73:
                    // Terminal, siren, Iplus and Wlink siren events carry a 0-based index and show
                    // it plus one, so Event1 0 reads as terminal 1.
                    eventString = "Allarme tamper terminale " + (Event1 + 1).ToString();
                    eventFamily = EVT_ALARM;
                    break;

                case 74:
                    eventString = "Codice errato terminale " + (Event1 + 1).ToString();
                    eventFamily = EVT_VARIOUS;
                    break;

                case 75:
                    eventString = "Codice errato proxy terminale " + (Event1 + 1).ToString();
                    eventFamily = EVT_VARIOUS;
                    break;
                //###########################################################################################
                case 76:
                    eventString = "Guasto batteria sirena " + (Event1 + 1).ToString();
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 77:
                    eventString = "Guasto comunicazione sirena  " + (Event1 + 1).ToString();
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 78:
                    eventString = "Guasto altoparlante sirena  " + (Event1 + 1).ToString();
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 79:
                    eventString = "Allarme tamper sirena " + (Event1 + 1).ToString();
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 80:
                    eventString = "Inizio test batteria sirena " + (Event1 + 1).ToString();
                    eventFamily = EVT_VARIOUS;
                    break;

                case 81:
                    eventString = "Fine test batteria sirena " + (Event1 + 1).ToString();
                    eventFamily = EVT_VARIOUS;
                    break;

                case 82:
                    eventString = "Allarme prossimità sirena " + (Event1 + 1).ToString();
                    eventFamily = EVT_ALARM;
                    break;

                case 83:
                    eventString = "Codice errato da App";
                    eventFamily = EVT_VARIOUS;
                    break;
                //###########################################################################################
                case 84:
                    eventString = "Codice non abilitato da App";
                    eventFamily = EVT_USER;
                    break;

                case 85:
                    eventString = "Connessione GPRS: " + Event1.ToString();
                    eventFamily = EVT_VARIOUS;
                    break;

                case 86:
                    eventString = "Programmazione da App";
                    eventFamily = EVT_PROGRAMMING;
                    break;

                case 87:
                    eventString = "Allarme C1 canale:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 88:
                    eventString = "Allarme C2 canale:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 89:
                    eventString = "Allarme vibrazione canale:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 90:
                    eventString = "Allarme rimozione canale :" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 91:
                    eventString = "Allarme C1 canale in prova:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 92:
                    eventString = "Allarme C2 canale in prova:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 93:
                    eventString = "Allarme vibrazione canale in prova:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 94:
                    eventString = "Allarme rimozione canale in prova:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 95:
                    eventString = "Allarme tamper WlinkExtender: " + Event1.ToString();
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 96:
                    eventString = "Allarme supervizione WlinkExtender: " + Event1.ToString();
                    eventFamily = EVT_ALARM;
                    break;

                case 97:
                    eventString = "Batteria bassa WlinkExtender: " + Event1.ToString();
                    eventFamily = EVT_VARIOUS;
                    break;

                case 98:
                    eventString = "Allarme tamper sirena Wlink: " + (Event1 + 1).ToString();
                    eventFamily = EVT_ALARM;
                    break;

                case 99:
                    eventString = "Allarme supervisione sirena wlink: " + (Event1 + 1).ToString();
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 100:
                    eventString = "Batteria bassa sirena Wlink: " + (Event1 + 1).ToString();
                    eventFamily = EVT_VARIOUS;
                    break;

                case 101:
                    eventString = "Supervisione canale:" + nChanName;
                    eventFamily = EVT_DETECTOR;
                    break;

                case 102:
                    eventString = "Supervisione sirena Wlink: " + (Event1 + 1).ToString();
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 103:
                    eventString = "Mascheramento rilevatore:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 104:
                    eventString = "Mascheramento rilevatore in prova:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;
                case 105:
                    eventString = "Mascheramento linea DAC:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                case 106:
                    eventString = "Mascheramento linea DAC in prova:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                case 107:
                    eventString = "Vibrazione linea DAC:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 108:
                    eventString = "Vibrazione linea DAC in prova:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                case 109:
                    eventString = "Rimozione linea DAC:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                case 110:
                    eventString = "Rimozione linea DAC in prova:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                case 111:
                    eventString = "Apertura linea DAC:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 112:
                    eventString = "Apertura linea DAC in prova:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                case 113:
                    eventString = "Allarme microonda linea:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                case 114:
                    eventString = "Allarme microonda linea in prova:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;
                case 115:
                    eventString = "Variazione stato da ingresso:" + gName;
                    eventFamily = EVT_SYSTEM_STATE;
                    break;
                //###########################################################################################
                case 116:
                    eventString = "Avvio comunicatore:  chiamate" + Event1.ToString();
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 117:
                    eventString = "Autoesclusione accensione:  ingressi " + Event1.ToString();
                    eventFamily = EVT_VARIOUS;
                    break;

                case 118:
                    eventString = "Autoesclusione accesione automatica:  ingressi " + Event1.ToString();
                    eventFamily = EVT_VARIOUS;
                    break;

                case 119:
                    // Codes 119 to 122 produce texts like those of codes 2, 28, 43 and 12 but are
                    // separate codes. Code 120 is in EVT_VARIOUS, while code 28 is in EVT_USER.
                    eventString = "Variazione stato da App: " + nCodName;
                    eventFamily = EVT_SYSTEM_STATE;
                    break;

                case 120:
                    eventString = "Codice fuori orario da App: " + nCodName;
                    eventFamily = EVT_VARIOUS;
                    break;

                case 121:
                    eventString = "Tacitazione allarme da App: " + nCodName;
                    eventFamily = EVT_VARIOUS;
                    break;

                case 122:
                    eventString = "Codice errato da App";
                    eventFamily = EVT_VARIOUS;
                    break;
                //###########################################################################################
                case 123:
                    eventString = "Impulso allarme linea:" + nIoName;
                    eventFamily = EVT_ALARM;
                    break;

                case 124:
                    eventString = "Impulso vibrazione canale:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 125:
                    eventString = "Aggiornamento firmware centrale";
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 126:
                    eventString = "Aggiornamento firmware periferiche";
                    eventFamily = EVT_TECHNICALS;
                    break;
                //###########################################################################################
                case 127:
                    eventString = "Jamming comunicatore";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 128:
                    eventString = "Fine jamming comunicatore";
                    eventFamily = EVT_VARIOUS;
                    break;

                case 129:
                    eventString = "Allarme microonda canale: " + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 130:
                    eventString = "Allarme microonda canale: " + nChanName;
                    eventFamily = EVT_ALARM;
                    break;
                //###########################################################################################
                case 131:
                    eventString = "Guasto comunicazione Iplus: " + (Event1 + 1).ToString();
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 132:
                    eventString = "Allarme stazionamento canale: " + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 133:
                    eventString = "Allarme stazionamento canale in prova: " + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 134:
                    eventString = "Gruppo ON:";
                    eventFamily = EVT_SYSTEM_STATE;
                    break;
                //###########################################################################################
                case 135:
                    eventString = "Gruppo OFF:";
                    eventFamily = EVT_SYSTEM_STATE;
                    break;

                case 136:
                    eventString = "Esclusione linea:" + nIoName;
                    eventFamily = EVT_DETECTOR;
                    break;

                case 137:
                    eventString = "Attivazione linea:" + nIoName;
                    eventFamily = EVT_DETECTOR;
                    break;

                case 138:
                    eventString = "Esclusione canale:" + nChanName;
                    eventFamily = EVT_DETECTOR;
                    break;
                //###########################################################################################
                case 139:
                    eventString = "Attivazione canale:" + nChanName;
                    eventFamily = EVT_DETECTOR;
                    break;

                case 140:
                    eventString = "Ripristino canale:" + nChanName;
                    eventFamily = EVT_DETECTOR;
                    break;

                case 141:
                    eventString = "Ripristino linea:" + nIoName;
                    eventFamily = EVT_DETECTOR;
                    break;

                case 142:
                    eventString = "Assenza rete Wlink extender:" + Event1.ToString();
                    eventFamily = EVT_TECHNICALS;
                    break;
                //###########################################################################################
                case 143:
                    eventString = "Ripristino batteria Wlink extender:" + Event1.ToString();
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 144:
                    eventString = "Ripristino rete Wlink extender:" + Event1.ToString();
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 145:
                    eventString = "Temperatura massima rilevatore:" + nChanName;
                    eventFamily = EVT_DETECTOR;
                    break;

                case 146:
                    eventString = "Temperatura massima rilevatore in prova:" + nChanName;
                    eventFamily = EVT_DETECTOR;
                    break;
                //###########################################################################################
                case 147:
                    eventString = "Fine mascheramento radio";
                    eventFamily = EVT_TECHNICALS;
                    break;

                case 148:
                    eventString = "Snapshot acquisito: " + nChanName;
                    eventFamily = EVT_DETECTOR;
                    break;

                case 149:
                    eventString = "Programmazione sistema: " + nCodName;
                    eventFamily = EVT_PROGRAMMING;
                    break;
                //###########################################################################################
                case 150:
                    // Depending on firmware, Event1 is read as a line index or as a group mask.
                    // GATE devices from 1.16 and IMX devices from 11.16 get the line name; all
                    // others get the eight-character group text, and any other device family is
                    // never treated as updated.
                    bool isFwOk = false;
                    if (ClsApplication.TipoCentrale(Centrale.head.IdDispositivo) == EnumTipoDevice.GATE)
                    {
                        isFwOk = IsFirmwareUpdated(Centrale.head.VersionePrincipale, Centrale.head.VersioneRevisioni, 1, 16);
                    }
                    if (ClsApplication.TipoCentrale(Centrale.head.IdDispositivo) == EnumTipoDevice.IMX)
                    {
                        isFwOk = IsFirmwareUpdated(Centrale.head.VersionePrincipale, Centrale.head.VersioneRevisioni, 11, 16);
                    }
                    // The group text is prepared first and replaced only when the firmware check
                    // passes. Event1 of -1 casts to 0xFFFFFFFF and shows all eight groups.
                    tmpStr = GetGruppiString((uint)Event1, false);
                    if (isFwOk)
                        tmpStr = GetLineaName(Event1);

                    eventString = "Attivazione controllo linea: " + tmpStr;
                    eventFamily = EVT_DETECTOR;
                    break;

                case 151:
                    // isFwOk was declared in case 150. Switch sections share one scope, so it is
                    // reassigned here rather than declared again.
                    isFwOk = false;
                    if (ClsApplication.TipoCentrale(Centrale.head.IdDispositivo) == EnumTipoDevice.GATE)
                    {
                        isFwOk = IsFirmwareUpdated(Centrale.head.VersionePrincipale, Centrale.head.VersioneRevisioni, 1, 16);
                    }
                    if (ClsApplication.TipoCentrale(Centrale.head.IdDispositivo) == EnumTipoDevice.IMX)
                    {
                        isFwOk = IsFirmwareUpdated(Centrale.head.VersionePrincipale, Centrale.head.VersioneRevisioni, 11, 16);
                    }
                    tmpStr = GetGruppiString((uint)Event1, false);
                    if (isFwOk)
                        tmpStr = GetLineaName(Event1);

                    eventString = "Ripristino controllo linea: " + tmpStr;
                    eventFamily = EVT_DETECTOR;
                    break;

                case 152:
                    eventString = "Inizio ";
                    // Any nonzero Event1 reads as a start; only 0 reads as an end.
                    if (Event1 == 0)
                        eventString = "Fine ";
                    eventString += "condizionamento batteria";
                    eventFamily = EVT_TECHNICALS;
                    break;


                case 153:
                    eventString = "Riarmo canale:" + nChanName;
                    eventFamily = EVT_ALARM;
                    break;

                case 154:
                    eventString = "Riarmo canale: " + nChanName + ", Contatto C1 ";
                    eventFamily = EVT_ALARM;
                    break;

                case 155:
                    eventString = "Riarmo canale: " + nChanName + ", Contatto C2 ";
                    eventFamily = EVT_ALARM;
                    break;

                //###########################################################################################
                case 56:
                case 67:
                    eventString = "Evento debug - codice Event1 [ " + Event1.ToString() + " ]";
                    eventFamily = EVT_DEBUG;
                    break;
                //###########################################################################################
                default:
                    // Unknown codes keep eventFamily at 0, which matches no EVT_ family, so a
                    // caller filtering by family never selects them.
                    eventString = "Evento non decodificato da questa versione: " + EventCode.ToString() + " [dettaglio " + Event1.ToString() + "]";
                    break;
            }//qswitch
        }
        catch (Exception ex)
        {
            // Exceptions inside the switch are logged to the local file only, not to the cloud,
            // and the event becomes a generic error text in the EVT_VARIOUS family. An exception
            // thrown by SaveLogsFile itself is not caught.
            SaveLogsFile("ClsApplication", "SetImxEventStringWithEventcode", Convert.ToString(EventCode), ex.Message);
            eventString = "Errore decodifica evento: " + "Codice " + EventCode.ToString();
            eventFamily = EVT_VARIOUS;
        }
        // The struct is built from the locals on every path, including the catch path, so the
        // returned text is never null.
        EventParseStruct prs = new()
        {
            eventString = eventString,
            EvtFamiliy = eventFamily
        };
        return prs;

    }// function setImxEvent(int EventCode, int Event1 = -1)
    #endregion


}
