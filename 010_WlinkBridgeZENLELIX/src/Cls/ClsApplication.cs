/*
 * Holds the application's shared state and helpers as static members: the WlinkBridge.Core in
 * Centrale with its programming arrays, the connection settings, file paths, and enums that name
 * model, connection and device-type codes. UI helpers put message boxes and the single progress
 * window on the WPF dispatcher. Image helpers turn model codes and on/off states into BitmapImages
 * from /Img. Slot helpers scan Centrale.prog arrays for free or used entries, treating 0 as an
 * empty channel or siren and 0xFFFFFFFF as an empty remote code. Calling init replaces Centrale,
 * so anything read from the old Core belongs to a discarded object.
 */
using TorvaVo;
using HandyControl.Tools;
using System;
using System.IO;
using System.Net;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using WlinkBridge;

namespace WlinkBridgeZENLELIX.Cls
{
    /// <summary>
    /// Static, so every field is one process-wide value shared by all windows and pages.
    /// ShowMessage, ShowProgress, UpdateProgress and HideProgress are the only members that switch
    /// to the UI thread, through Application.Current.Dispatcher.
    /// </summary>
    public static class ClsApplication
    {

          /// <summary>
          /// Worked out once when the class first loads: the user's Documents folder followed by
          /// two fixed subfolder levels. Nothing here creates the folder, so code that writes there
          /// must make sure it exists.
          /// </summary>
          public static string ApplicationDocFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZENLELIX Safe Living", "Wlink Bridge");

        // Parametri connessione applicazione

          public static string ApplicationFile = "";

        // Programmazione

          public static string ProgrammingFilePath;
          /// <summary>
          /// Has no initializer, so it stays null until a caller assigns it, and init clears
          /// neither it nor ProgrammingFilePath.
          /// </summary>
          public static byte[] ProgrammingBuffer;

        // Parti grafiche

          public static int Theme = 0;

    
          /// <summary>
          /// Model codes as integers, cast from an int model number in ImmaginePeriferica and
          /// ImmagineSirena. The numbers are not contiguous; for example 117, 118 and 120 have no
          /// name. A cast from an unnamed number still succeeds in C#, giving a value that matches
          /// no named case.
          /// </summary>
          public enum enumPeriferiche
        {

            /// <summary>
            /// 0 marks an empty entry: GetIndexWlinkSirenLibero and GetNumSireneWlink treat a
            /// WlinkSireneTipo of 0 as a free slot.
            /// </summary>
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

            /// <summary>
            /// Set apart at 251, far above the other codes. It has no image case, so
            /// ImmaginePeriferica shows the default logo for it.
            /// </summary>
            TABLET = 251
        }

        /// <summary>
        /// Connection kinds kept in StructTipoConnessione.TipoConnessione. OFFLINE is 10, not the
        /// next number after 4, so the values are not a dense 0..n range.
        /// </summary>
        public enum EnumTipoConnessione : int
        {
            WIRED = 0, 
            RADIO_WLINK = 1, 
            TCP_IP = 2, 
            GPRS = 3,
            ZENLELIX_CLOUD = 4,
            OFFLINE = 10
        }

        /// <summary>
        /// ALTRO is 255, apart from the 0 to 3 run, so every value still fits in one byte.
        /// </summary>
        public enum EnumTipoDevice : int
        {
            XPANEL =0,
            IMX = 1,
            INFINITE = 2,
            GATE = 3,
            ALTRO = 255
        }

        /// <summary>
        /// Each member is its own bit, so both can be set at once as 3. The enum has no Flags
        /// attribute, so test with a bitwise AND; ToString of 3 prints only the number.
        /// </summary>
        public enum EnumFlagsSupervisione : int
        {
            DETECTOR_ON = 1,
            SIREN_ON = 2
        }


        /// <summary>
        /// A value type: reading ClsApplication.TipoConnessione into a local copies it, so changes
        /// to the copy only take effect once assigned back to the static field.
        /// </summary>
        public struct StructTipoConnessione
        {
            public EnumTipoConnessione TipoConnessione;
            public string CodiceUtente;
            public UInt16 IdSistemaWlink;
            public UInt16 IdDispositivoWlink;
            public string Hostname;
            public UInt16 Port;
            public string UID;
            public string UIDPassword;
            public UInt16 GprsPort;
            public string GprsHostname;
            public bool Set;
            public bool UsbPodOldVersionMode;

        }

        /// <summary>
        /// There is at most one progress window. Null means none is open, and ShowProgress and
        /// HideProgress rely on this. It starts null without an initializer, so the static
        /// constructor touches no window type and the class loads where WPF does not run.
        /// </summary>
        public static TorvaVo.FrmProgressMessage frmProgress;

        /// <summary>
        /// The one connection record for the session. As a static struct it starts with every field
        /// at its default: WIRED, null strings, zero ids and ports, and false flags.
        /// </summary>
        public static ClsApplication.StructTipoConnessione TipoConnessione;

        /// <summary>
        /// How the dongle's radio commands address the Bridge: as the unit of the Wlink system,
        /// one that holds only its programming image.
        /// </summary>
        public static UsbPod.ClsUsbPod.UsbPodDeviceAddressed DeviceAdressed = UsbPod.ClsUsbPod.UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED;
        public static UsbPod.ClsUsbPod.UsbPodDeviceType DeviceType = UsbPod.ClsUsbPod.UsbPodDeviceType.RxTx;

        /// <summary>
        /// Resets the session by clearing ApplicationFile and putting a new Core in Centrale.
        /// References to the old Centrale, its prog or its head held elsewhere still point at the
        /// old object. TipoConnessione, the programming buffer and path, and WizardConfig keep
        /// their values.
        /// </summary>
        public static void init()
        {
            ApplicationFile = "";
            Centrale = new WlinkBridge.Core();
        }


        /// <summary>
        /// Created when the class is first used, and again by init. Most helpers in the general-use
        /// region read Centrale.prog or Centrale.head at call time, so they work on whichever Core
        /// is current then.
        /// </summary>
        public static WlinkBridge.Core Centrale = new WlinkBridge.Core();

        #region " Tools "

        /// <summary>
        /// Callable from any thread: Dispatcher.Invoke runs the box on the UI thread and blocks the
        /// caller until the user presses OK. imgWarning only adds the warning icon; the caption is
        /// fixed.
        /// </summary>
        public static void ShowMessage(string text, bool imgWarning = false)
        {
            // Application.Current must exist here, so this and the progress helpers need a running
            // WPF application.
            Application.Current.Dispatcher.Invoke(new Action(() => {

                    // On main thread
                    if (imgWarning)
                    {
                        MessageBox.Show(text, "Wlink Bridge", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show(text, "Wlink Bridge", MessageBoxButton.OK);
                    }

            }));
        }

        /// <summary>
        /// Builds and shows the window on the calling thread, without the dispatcher that
        /// ShowMessage uses, and returns at once. The window gets empty texts and the Autoclose
        /// value.
        /// </summary>
        public static void ShowTimedCheck(float Autoclose = 2)
        {
            TorvaVo.FrmMessage frmtemp = new TorvaVo.FrmMessage("", "", Autoclose);
            frmtemp.Show();
        }

        /// <summary>
        /// Same pattern as ShowTimedCheck, passing Testo and Autoclose (default 4) to the error
        /// window; nothing here waits for it to close.
        /// </summary>
        public static void ShowTimedError(string Testo = "", float Autoclose = 4)
        {
            TorvaVo.FrmMessageError frmtemp = new TorvaVo.FrmMessageError(Testo, Autoclose);
            frmtemp.Show();
        }

        /// <summary>
        /// Reuses the window in frmProgress if one is open, otherwise creates it, then overwrites
        /// both texts, so an empty Descrizione clears the earlier description. Show is modeless:
        /// the caller carries on and the window stays up until HideProgress.
        /// </summary>
        public static void ShowProgress(string Titolo, string Descrizione = "")
        {

            Application.Current.Dispatcher.Invoke(new Action(() => {
               
                    if (frmProgress == null)
                    {
                        // Created with empty texts because both are set just below, so the
                        // constructor arguments never show.
                        frmProgress = new TorvaVo.FrmProgressMessage("", "");
                    }
                    frmProgress.Titolo = Titolo;
                    frmProgress.Descrizione = Descrizione;
                    frmProgress.Show();

            }));



        }

        public static void UpdateProgress(string Descrizione)
        {

            Application.Current.Dispatcher.Invoke(new Action(() => {
              
                    // This already runs on the UI thread, so the nested Invoke in ShowProgress
                    // runs inline and frmProgress is set before the next line. With no window
                    // open, the text becomes the title as well, and the description is set
                    // straight after.
                    if (frmProgress == null)
                    {
                        ShowProgress(Descrizione);
                    }
                    frmProgress.Descrizione = Descrizione;

            }));
        }

        public static void HideProgress()
        {

            Application.Current.Dispatcher.Invoke(new Action(() => {
             
                    // Returns quietly when no window is open, so a second call does nothing.
                    if (frmProgress == null) return;
                    // A closed WPF window cannot be shown again. The reference is dropped right
                    // after Close so the next ShowProgress builds a new one.
                    frmProgress.Close();
                    frmProgress = null;
                    // Forces a full collection on the UI thread each time the window is hidden;
                    // that thread waits while it runs.
                    System.GC.Collect();
            }));
        }

        /// <summary>
        /// True only for text that IPAddress.TryParse accepts as IPv4 or IPv6, so a host name such
        /// as "localhost" gives false. TryParse also accepts short forms such as "10", read as
        /// 0.0.0.10. The catch turns any exception from the parse into false.
        /// </summary>
        public static bool IsIPAddress(string ipAddress)
        {
            Boolean isIPAddress = false;
            IPAddress address;
            try
            {
                isIPAddress = IPAddress.TryParse(ipAddress, out address);

            }
            catch (System.Exception)
            {
                return false;
            }
            return isIPAddress;
        }

        /// <summary>
        /// Casts the model number to enumPeriferiche and picks the matching image from /Img. Each
        /// call builds a new BitmapImage, so callers never share one instance. For example 56 is
        /// MISTRAL_RS and gives Mistral_toon.png, while 117, which has no name, falls to the
        /// default logo, as does any model without a case.
        /// </summary>
        public static BitmapImage ImmaginePeriferica(Int32 modello)
        {
            switch ((enumPeriferiche)modello)
            {
                case enumPeriferiche.MISTRAL_RS:
                case enumPeriferiche.MISTRAL_RS_AMK:  
                case enumPeriferiche.MISTRAL_WLINK:
                case enumPeriferiche.MISTRAL_WLINK_DT:
                case enumPeriferiche.MISTRAL_WLINK_DT_AMK:
                case enumPeriferiche.MISTRAL_WLINK_PIR_AMK:
                    // BeginInit and EndInit bracket the property changes. The image takes its
                    // source only at EndInit, so UriSource has to be set between the two.
                    BitmapImage myimage = new BitmapImage();
                    myimage.BeginInit();
                    myimage.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                    myimage.EndInit();
                    return myimage;

                case enumPeriferiche.GHIBLI_RS:
                case enumPeriferiche.GHIBLI_WLINK:
                case enumPeriferiche.GHIBLI_WLINK_DT:
                case enumPeriferiche.GHIBLI_WLINK_DT_AMK:
                case enumPeriferiche.GHIBLI_WLINK_PIR_AMK:
                    BitmapImage myimage1 = new BitmapImage();
                    myimage1.BeginInit();
                    myimage1.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                    myimage1.EndInit();
                    return myimage1;

                case enumPeriferiche.ORION_WLINK:
                case enumPeriferiche.ORION_WLINK_DT:
                    BitmapImage myimage2 = new BitmapImage();
                    myimage2.BeginInit();
                    myimage2.UriSource = new Uri("/Img/Orion_toon.png", UriKind.RelativeOrAbsolute);
                    myimage2.EndInit();
                    return myimage2;

                case enumPeriferiche.VEGA_RS:
                case enumPeriferiche.VEGA_WLINK:
                case enumPeriferiche.VEGA_DUAL_WLINK:
                    BitmapImage myimage3 = new BitmapImage();
                    myimage3.BeginInit();
                    myimage3.UriSource = new Uri("/Img/Vega_toon.png", UriKind.RelativeOrAbsolute);
                    myimage3.EndInit();
                    return myimage3;

                case enumPeriferiche.FULLDOOR:
                    BitmapImage myimage4 = new BitmapImage();
                    myimage4.BeginInit();
                    myimage4.UriSource = new Uri("/Img/Fulldoor_toon.png", UriKind.RelativeOrAbsolute);
                    myimage4.EndInit();
                    return myimage4;

                case enumPeriferiche.MINIDOOR:
                    BitmapImage myimage5 = new BitmapImage();
                    myimage5.BeginInit();
                    myimage5.UriSource = new Uri("/Img/Minidoor_toon.png", UriKind.RelativeOrAbsolute);
                    myimage5.EndInit();
                    return myimage5;

            case enumPeriferiche.MICRODOOR:
                    BitmapImage myimage6 = new BitmapImage();
                    myimage6.BeginInit();
                    myimage6.UriSource = new Uri("/Img/Microdoor_toon.png", UriKind.RelativeOrAbsolute);
                    myimage6.EndInit();
                    return myimage6;

                case enumPeriferiche.MICRODOOR_SX:
                    BitmapImage myimage7 = new BitmapImage();
                    myimage7.BeginInit();
                    myimage7.UriSource = new Uri("/Img/Microdoor_toon.png", UriKind.RelativeOrAbsolute);
                    myimage7.EndInit();
                    return myimage7;

                case enumPeriferiche.UNIGUARD:
                    BitmapImage myimage8 = new BitmapImage();
                    myimage8.BeginInit();
                    myimage8.UriSource = new Uri("/Img/Uniguard_toon.png", UriKind.RelativeOrAbsolute);
                    myimage8.EndInit();
                    return myimage8;

                case enumPeriferiche.SENSE:
                    BitmapImage myimage9 = new BitmapImage();
                    myimage9.BeginInit();
                    myimage9.UriSource = new Uri("/Img/Sense_toon.png", UriKind.RelativeOrAbsolute);
                    myimage9.EndInit();
                    return myimage9;

                case enumPeriferiche.NEMO_WLINK:
                    BitmapImage myimage10 = new BitmapImage();
                    myimage10.BeginInit();
                    myimage10.UriSource = new Uri("/Img/NEmo_toon.png", UriKind.RelativeOrAbsolute);
                    myimage10.EndInit();
                    return myimage10;

                case enumPeriferiche.SIRIO_RS:
                case enumPeriferiche.SIRIO_WLINK:
                    BitmapImage myimage11 = new BitmapImage();
                    myimage11.BeginInit();
                    myimage11.UriSource = new Uri("/Img/Sirio_toon.png", UriKind.RelativeOrAbsolute);
                    myimage11.EndInit();
                    return myimage11;
                case enumPeriferiche.SENTINEL_WLINK:
                case enumPeriferiche.SENTINEL_I_WLINK:
                case enumPeriferiche.SENTINEL_RS:
                case enumPeriferiche.SENTINEL_IRS:
                    BitmapImage myimage13 = new BitmapImage();
                    myimage13.BeginInit();
                    myimage13.UriSource = new Uri("/Img/Sentinel_toon.png", UriKind.RelativeOrAbsolute);
                    myimage13.EndInit();
                    return myimage13;

                // Only the RS variants of INNOVA have a case here; INNOVA and INNOVA_HID reach the
                // default logo.
                case enumPeriferiche.INNOVA_RS:
                case enumPeriferiche.INNOVA_RS_HID:
                    BitmapImage myimage14 = new BitmapImage();
                    myimage14.BeginInit();
                    myimage14.UriSource = new Uri("/Img/Innova.png", UriKind.RelativeOrAbsolute);
                    myimage14.EndInit();
                    return myimage14;

                // All four outdoor RS variants share one image. The non-RS outdoor codes 98 and 99
                // fall to the default.
                case enumPeriferiche.INNOVA_OUTDOOR_RS_ST:
                case enumPeriferiche.INNOVA_OUTDOOR_RS_WA:
                case enumPeriferiche.INNOVA_OUTDOOR_RS_OST:
                case enumPeriferiche.INNOVA_OUTDOOR_RS_OWA:
                    BitmapImage myimage15 = new BitmapImage();
                    myimage15.BeginInit();
                    myimage15.UriSource = new Uri("/Img/InnovaOutdoor_std.png", UriKind.RelativeOrAbsolute);
                    myimage15.EndInit();
                    return myimage15;

                case enumPeriferiche.GEMINI_WLINK:
                    BitmapImage myimage16 = new BitmapImage();
                    myimage16.BeginInit();
                    myimage16.UriSource = new Uri("/Img/Gemini_toon.png", UriKind.RelativeOrAbsolute);
                    myimage16.EndInit();
                    return myimage16;

                case enumPeriferiche.GEMINI_RS:
                    BitmapImage myimage17 = new BitmapImage();
                    myimage17.BeginInit();
                    myimage17.UriSource = new Uri("/Img/Gemini_toon.png", UriKind.RelativeOrAbsolute);
                    myimage17.EndInit();
                    return myimage17;

                case enumPeriferiche.BORA_RS:
                    BitmapImage myimage18 = new BitmapImage();
                    myimage18.BeginInit();
                    myimage18.UriSource = new Uri("/Img/Bora_toon.png", UriKind.RelativeOrAbsolute);
                    myimage18.EndInit();
                    return myimage18;

                case enumPeriferiche.BORA_WLINK:
                    BitmapImage myimage19 = new BitmapImage();
                    myimage19.BeginInit();
                    myimage19.UriSource = new Uri("/Img/Bora_toon.png", UriKind.RelativeOrAbsolute);
                    myimage19.EndInit();
                    return myimage19;

                case enumPeriferiche.BORA_DUAL_WLINK:
                    BitmapImage myimage20 = new BitmapImage();
                    myimage20.BeginInit();
                    myimage20.UriSource = new Uri("/Img/Bora_toon.png", UriKind.RelativeOrAbsolute);
                    myimage20.EndInit();
                    return myimage20;

                case enumPeriferiche.OBSERVER:
                    BitmapImage myimage21 = new BitmapImage();
                    myimage21.BeginInit();
                    myimage21.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                    myimage21.EndInit();
                    return myimage21;

                case enumPeriferiche.OBSERVER_AMK:
                    BitmapImage myimage22 = new BitmapImage();
                    myimage22.BeginInit();
                    myimage22.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                    myimage22.EndInit();
                    return myimage22;

                case enumPeriferiche.OBSERVER_WLINK:
                    BitmapImage myimage23 = new BitmapImage();
                    myimage23.BeginInit();
                    myimage23.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                    myimage23.EndInit();
                    return myimage23;

                case enumPeriferiche.OBSERVER_DUAL_WLINK:
                    BitmapImage myimage24 = new BitmapImage();
                    myimage24.BeginInit();
                    myimage24.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                    myimage24.EndInit();
                    return myimage24;

                case enumPeriferiche.OBSERVER_DUAL_WLINK_AMK:
                    BitmapImage myimage25 = new BitmapImage();
                    myimage25.BeginInit();
                    myimage25.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                    myimage25.EndInit();
                    return myimage25;

                case enumPeriferiche.GUARDIAN_RS:
                    BitmapImage myimage26 = new BitmapImage();
                    myimage26.BeginInit();
                    myimage26.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    myimage26.EndInit();
                    return myimage26;

                case enumPeriferiche.GUARDIAN:
                    BitmapImage myimage27 = new BitmapImage();
                    myimage27.BeginInit();
                    myimage27.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    myimage27.EndInit();
                    return myimage27;

                case enumPeriferiche.GUARDIAN_RS_WA:
                    BitmapImage myimage28 = new BitmapImage();
                    myimage28.BeginInit();
                    myimage28.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    myimage28.EndInit();
                    return myimage28;

                case enumPeriferiche.GUARDIAN_OBS_ID:
                    BitmapImage myimage29 = new BitmapImage();
                    myimage29.BeginInit();
                    myimage29.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    myimage29.EndInit();
                    return myimage29;

                case enumPeriferiche.GUARDIAN_WLINK:
                    BitmapImage myimage30 = new BitmapImage();
                    myimage30.BeginInit();
                    myimage30.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    myimage30.EndInit();
                    return myimage30;

                case enumPeriferiche.GUARDIAN_WLINK_WA:
                    BitmapImage myimage31 = new BitmapImage();
                    myimage31.BeginInit();
                    myimage31.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    myimage31.EndInit();
                    return myimage31;

                case enumPeriferiche.GUARDIAN_OBS_WLINK_ID:
                    BitmapImage myimage32 = new BitmapImage();
                    myimage32.BeginInit();
                    myimage32.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    myimage32.EndInit();
                    return myimage32;

                case enumPeriferiche.VOX_WLINK:
                    BitmapImage myimage33 = new BitmapImage();
                    myimage33.BeginInit();
                    myimage33.UriSource = new Uri("/Img/Vox_toon.png", UriKind.RelativeOrAbsolute);
                    myimage33.EndInit();
                    return myimage33;

                case enumPeriferiche.BEEP_WLINK:
                    BitmapImage myimage34 = new BitmapImage();
                    myimage34.BeginInit();
                    myimage34.UriSource = new Uri("/Img/Beep_toon.png", UriKind.RelativeOrAbsolute);
                    myimage34.EndInit();
                    return myimage34;

                case enumPeriferiche.EVO_WLINK:
                    BitmapImage myimage35 = new BitmapImage();
                    myimage35.BeginInit();
                    myimage35.UriSource = new Uri("/Img/Evo_toon.png", UriKind.RelativeOrAbsolute);
                    myimage35.EndInit();
                    return myimage35;

                case enumPeriferiche.FLY_WLINK:
                    BitmapImage myimage36 = new BitmapImage();
                    myimage36.BeginInit();
                    myimage36.UriSource = new Uri("/Img/Fly_toon.png", UriKind.RelativeOrAbsolute);
                    myimage36.EndInit();
                    return myimage36;

                case enumPeriferiche.VISION_WLINK:
                    BitmapImage myimage37 = new BitmapImage();
                    myimage37.BeginInit();
                    myimage37.UriSource = new Uri("/Img/Vision_toon_noborder.png", UriKind.RelativeOrAbsolute);
                    myimage37.EndInit();
                    return myimage37;

                case enumPeriferiche.APE_WLINK:
                    BitmapImage myimage38 = new BitmapImage();
                    myimage38.BeginInit();
                    myimage38.UriSource = new Uri("/Img/ape_toon.png", UriKind.RelativeOrAbsolute);
                    myimage38.EndInit();
                    return myimage38;


                case enumPeriferiche.APE_WLINK_PROXY:
                    BitmapImage myimage39 = new BitmapImage();
                    myimage39.BeginInit();
                    myimage39.UriSource = new Uri("/Img/ape_toon.png", UriKind.RelativeOrAbsolute);
                    myimage39.EndInit();
                    return myimage39;

                // Reached by model 0 (NON_REGISTRATO), by named codes with no case and by numbers
                // outside the enum.
                default:
                    BitmapImage myimage99 = new BitmapImage();
                    myimage99.BeginInit();
                    myimage99.UriSource = new Uri("/Img/Logo_ZENLELIX_White.png", UriKind.RelativeOrAbsolute);
                    myimage99.EndInit();
                    return myimage99;
            }

            

        }

        /// <summary>
        /// The path is used as given, relative or absolute. A string that is not a valid URI throws
        /// UriFormatException from the Uri constructor.
        /// </summary>
        public static BitmapImage LoadImageFromPath(string Path)
        {
            BitmapImage myimage2 = new BitmapImage();
            myimage2.BeginInit();
            myimage2.UriSource = new Uri(Path, UriKind.RelativeOrAbsolute);
            myimage2.EndInit();
            return myimage2;
        }

        /// <summary>
        /// Tipo 1 gives the Diesis image. Tipo 2 looks up the stored model of Wlink siren
        /// SirenIndex in Centrale.prog.WlinkSireneTipo, so SirenIndex must be a valid index there.
        /// For example a siren stored as 115 (FLY_RS) shows Fly_toon.png, and any other stored
        /// code, 0 included, shows Evo_toon.png.
        /// </summary>
        public static BitmapImage ImmagineSirena(Int32 Tipo, Int32 SirenIndex)
        {

            BitmapImage img = new BitmapImage();
            img.BeginInit();

            switch (Tipo)
            {
                case 1: // Diesis
                    img.UriSource = new Uri("/Img/Diesis_toon.png", UriKind.RelativeOrAbsolute);
                    break;

                case 2: // Wlink
                    switch ((enumPeriferiche)Centrale.prog.WlinkSireneTipo[SirenIndex])
                    {
                        case enumPeriferiche.FLY:
                        case enumPeriferiche.FLY_RS:
                            img.UriSource = new Uri("/Img/Fly_toon.png", UriKind.RelativeOrAbsolute);
                            break;

                        case enumPeriferiche.EVO_WLINK:
                        case enumPeriferiche.DSOUND:
                        case enumPeriferiche.EVO_DRS:
                        // default shares the EVO branch, so the three named cases above it pick
                        // the same image as any unknown code.
                        default:
                            img.UriSource = new Uri("/Img/Evo_toon.png", UriKind.RelativeOrAbsolute);
                            break;
                    }
                    break;
            }

            img.EndInit();


            return img;
        }

        /// <summary>
        /// Picks the lit or unlit LED image, as a new BitmapImage on each call.
        /// </summary>
        public static BitmapImage ImmagineLed(bool Acceso)
        {
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            if (Acceso)
            {
                img.UriSource = new Uri("/Img/led_on_32.png", UriKind.RelativeOrAbsolute);
            }
            else
            {
                img.UriSource = new Uri("/Img/led_off_32.png", UriKind.RelativeOrAbsolute);
            }
            img.EndInit();

            return img;
        }

        /// <summary>
        /// Same as ImmagineLed, but with the lit and unlit bulb icons.
        /// </summary>
        public static BitmapImage ImmagineLampadina(bool Acceso)
        {
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            if (Acceso)
            {
                img.UriSource = new Uri("/Img/icons8-luce-accesa-100.png", UriKind.RelativeOrAbsolute);
            }
            else
            {
                img.UriSource = new Uri("/Img/icons8-luce-spenta-100.png", UriKind.RelativeOrAbsolute);
            }
            img.EndInit();

            return img;
        }

        #endregion

        #region "Funzioni di Uso Generale"

        /// <summary>
        /// Formats the firmware as major.revision, padding the revision to two digits: head 3 and 5
        /// gives "3.05", and 3 and 12 gives "3.12". A revision of 100 or more prints all its
        /// digits. A major version of 0 gives the placeholder "##.##" whatever the revision.
        /// </summary>
        public static string GetFwVersion()
        {
            if (Centrale.head.VersionePrincipale != 0)
            {
                string strNew;
                strNew = System.Convert.ToString(Centrale.head.VersioneRevisioni);
                if (Centrale.head.VersioneRevisioni < 10)
                {
                    strNew = "0" + strNew;
                }
                return Centrale.head.VersionePrincipale + "." + strNew;
            }
            return "##.##";
        }

        /// <summary>
        /// Compares major versions first and revisions only when the majors are equal; a device
        /// exactly at the minimum counts as updated. Revisions are compared as integers, so device
        /// 2.10 against minimum 2.5 is true (10 &gt;= 5), and 1.99 against 2.0 is false.
        /// </summary>
        public static bool IsFirmwareUpdated(int DeviceFirmware, int DeviceRevision, int MinFirmware, int MinRevision)
        {

            if ((DeviceFirmware > MinFirmware) || ((DeviceFirmware == MinFirmware) && (DeviceRevision >= MinRevision)) )
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// First channel in 0..MaxCanali-1 whose CanaleDispositivo is 0, or -1 when all are taken.
        /// Callers must check for -1 before using the result as an index.
        /// </summary>
        public static int GetIndexCanaleLibero()
        {
            for (int i = 0; i < Centrale.MaxCanali; i++)
            {
                if (Centrale.prog.CanaleDispositivo[i] == 0) { return i; }
            }

            return -1;
        }

        /// <summary>
        /// Empties channel indexCanale (the channel page's reset): device, address, and its
        /// nibbles of UsciteCanali and FlagsCanali; the other channel of those bytes keeps its own.
        /// </summary>
        public static void ResetCanale(int indexCanale)
        {
            // Any exception, for instance from an index outside the arrays, is caught and dropped,
            // and the steps that already ran stay done.
            try
            {
                // Two channels share each byte of UsciteCanali and FlagsCanali: channel 4 uses the
                // low nibble of byte 2 and channel 5 the high nibble of the same byte.
                int i = indexCanale;

                ClsApplication.Centrale.prog.CanaleIndirizzo[i] = 0;
                ClsApplication.Centrale.prog.CanaleDispositivo[i] = 0;
                // This clears only this channel's nibble, so the paired channel's output survives.
                // It must match the nibble layout used in CtlPrgCanali.SetDataToList.
                if (i % 2 == 0)
                    ClsApplication.Centrale.prog.UsciteCanali[i / 2] &= 0xF0;
                else
                    ClsApplication.Centrale.prog.UsciteCanali[i / 2] &= 0x0F;
                // Reset also clears the channel's flag nibble, which the grid does not show.
                if (i % 2 == 0)
                    ClsApplication.Centrale.prog.FlagsCanali[i / 2] &= 0xF0;
                else
                    ClsApplication.Centrale.prog.FlagsCanali[i / 2] &= 0x0F;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same search over the first MaxSireneWlink entries of WlinkSireneTipo: the first 0, or -1
        /// when all are taken.
        /// </summary>
        public static int GetIndexWlinkSirenLibero()
        {
            for (int i = 0; i < Centrale.MaxSireneWlink; i++)
            {
                if (Centrale.prog.WlinkSireneTipo[i] == 0) { return i; }
            }

            return -1;
        }

        /// <summary>
        /// Turns the zero-based index into the one-based label: channel 0 gives "Canale 1".
        /// </summary>
        public static string GetChannelName(int Channel)
        {

            return "Canale " + (Channel+1); ;
        }

        /// <summary>
        /// Remote slots use 0xFFFFFFFF, not 0, as the empty marker, so a stored code of 0 counts as
        /// taken. Returns the first empty index below MaxTelecomandi, or -1.
        /// </summary>
        public static int GetIndexCodiceLibero()
        {
            for (int i = 0; i < Centrale.MaxTelecomandi; i++)
            {
                if (Centrale.prog.CodiceNumero[i] == 0xFFFFFFFF) { return i; }
            }

            return -1;
        }


        /// <summary>
        /// Counts nonzero entries of CanaleDispositivo among indexes 0 to 79, whatever
        /// Centrale.MaxCanali holds.
        /// </summary>
        public static int GetNumCanaliOccupati()
        {
            int n = 0;

            for (int i = 0; i < 80; i++)
            {
                if (Centrale.prog.CanaleDispositivo[i] != 0)
                {
                    n++;
                }
            }

            return n;
        }

        /// <summary>
        /// Counts nonzero entries among indexes 0 to 15 of WlinkSireneTipo.
        /// </summary>
        public static int GetNumSireneWlink()
        {
            int n = 0;

            for (int i = 0; i < 16; i++)
            {
                if (Centrale.prog.WlinkSireneTipo[i] != 0)
                {
                    n++;
                }
            }

            return n;

        }

        /// <summary>
        /// Counts the entries among indexes 0 to 31 of CodiceNumero that differ from the 0xFFFFFFFF
        /// empty marker.
        /// </summary>
        public static int GetNumCrypto()
        {
            int n = 0;

            for (int i = 0; i < 32; i++)
            {
                if (Centrale.prog.CodiceNumero[i] != 0xFFFFFFFF)
                {
                    n++;
                }
            }

            return n;
        }

        /// <summary>
        /// True when any of the MaxTelecomandi slots already holds this remote. The remote is the
        /// upper 16 bits of the code: FastSync gives it a new random id in the lower 16 each time.
        /// </summary>
        public static bool RadiocomandoPresente(uint value)
        {

            // Only the upper halves are compared, so 0x12340001 and 0x1234ABCD are the same
            // remote. An empty slot, 0xFFFFFFFF, has upper half 0xFFFF, so a value whose upper
            // half is 0xFFFF matches whenever any slot is free.
            for (int i = 0; i < Centrale.MaxTelecomandi; i++)
            {
                if ((Centrale.prog.CodiceNumero[i] & 0xFFFF_0000) == (value & 0xFFFF_0000))
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Both bounds are inclusive: with min 0 and max 5, 5 passes and 6 does not.
        /// </summary>
        public static bool CheckValueLimits(int val, int min, int max)
        {

            if ( val >= min && val <= max )
            {
                return true;
            }else
            {
                return false; 
            }
        }

        /// <summary>
        /// Visual Basic's IsNumeric checks the text first, and int.TryParse must then also succeed.
        /// So "12" with limits 0..20 passes, but "3.5", which IsNumeric accepts, fails at the
        /// parse. Empty text gives false.
        /// </summary>
        public static bool CheckValueLimits(string val, int min, int max)
        {
            if (Microsoft.VisualBasic.Information.IsNumeric(val))
            {
                if (!int.TryParse(val, out int n))
                {
                    return false;
                }

                if (n >= min && n <= max)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Plain counts and switches; the static WizardConfig starts with every count at zero and
        /// both flags false until something fills it in.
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

        public static ClsApplication.structWizardConfig WizardConfig;
    }
}
