/*
 * Static helper class for a WPF configuration tool. It holds application-wide state: the documents
 * folder, one shared UsbPod object, the current connection settings and the single progress
 * window. Most methods are stateless lookups that cast an integer model code to enumPeriferiche
 * and turn it, or a bitmask or status number, into a device category, a BitmapImage or a short
 * display string. The message and progress helpers run their window work through the application
 * Dispatcher. The progress window is created by ShowProgress, changed by UpdateProgress and
 * released by HideProgress, so these three share the frmProgress field. The remaining helpers
 * check numeric ranges and string lengths, pad strings and map values between ranges.
 */
using System;
using System.IO;

using System.Windows.Media.Imaging;
using System.Windows;
using System.Runtime.InteropServices;
using System.Security.Principal;
using iMX;

using UsbPod;

using HandyControl.Controls;
using System.Net.Sockets;
using System.Runtime.ConstrainedExecution;
using Microsoft.VisualBasic;
using FendeLia;

namespace TorvaVo.Cls
{
    /// <summary>
    /// Every member is static, so all callers share these fields for the whole process, and nothing
    /// here locks them.
    /// </summary>
    public static class ClsApplication
    {
        /// <summary>
        /// Root folder under the user's Documents directory, built once by the static initializer.
        /// SaveLogsFile writes its log file here and creates the folder first if it is missing.
        /// </summary>
        public static string ApplicationDocFilePath = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
            "Northwind Security",
            "Omnia"
        );

        /// <summary>
        /// Emptied again by init(). Nothing else in this class reads or writes it.
        /// </summary>
        public static string ApplicationFile = "";

        public static int Theme = 0;

        /// <summary>
        /// One device object created when the class is first used and shared by every caller,
        /// rather than one per window.
        /// </summary>
        public static UsbPod.ClsUsbPod usbPod = new UsbPod.ClsUsbPod();

        #region Next code Id/device

        /// <summary>
        /// Shared numeric identifiers that other code reads and writes. This class only declares
        /// them; IdCentrale and IdDispositivo start at 0.
        /// </summary>
        public static int IdCentrale = 0;
        public static int IdDispositivo = 0;
        public static ushort PrgWlinkSiteCode = 0;
        public static int NumIplus;
        public static int MaxExtenderWlink;

        #endregion

        public enum EnumThemeMode{
            LIGHT,
            DARK
        }

        public enum EnumTipoDevice
        {
            XPANEL,
            IMX,
            INFINITE,
            GATE,
            SOLO,
            ALTRO = 255
        }

        /// <summary>
        /// Permission bitmasks for user levels. FlagsUtenteInstallatore and FlagsUtenteMaster hold
        /// the same bits, so a test against one of them cannot tell the two apart.
        /// </summary>
        public const uint FlagsUtenteBasic = 0b00000000000011;
        public const uint FlagsUtenteStandard = 0b00000010111011;
        public const uint FlagsUtenteTecnico = 0b00111111111000;
        public const uint FlagsUtenteInstallatore = 0b10111111111111;
        public const uint FlagsUtenteMaster = 0b10111111111111;


        #region TIPO CONNESSIONE

        /// <summary>
        /// Connection parameters kept together as a value type. Because it is a struct, copying
        /// TipoConnessione into a local gives a separate copy, and changes to that copy do not
        /// reach the shared field.
        /// </summary>
        public struct StructTipoConnessione
        {
            public string CodiceUtente;
            public ushort IdSistemaWlink;
            public ushort IdDispositivoWlink;
            public string Hostname;
            public ushort Port;
            public string UID;
            public string UIDPassword;
            public ushort GprsPort;
            public string GprsHostname;
            public bool Set;
            public bool UsbPodOldVersionMode;
        }

        /// <summary>
        /// The single shared connection record. Write through ClsApplication.TipoConnessione.Field
        /// so the change lands on the static field itself.
        /// </summary>
        public static StructTipoConnessione TipoConnessione;

        #endregion

        /// <summary>
        /// Single progress window shared by ShowProgress, UpdateProgress and HideProgress. It is
        /// null whenever no progress window is open.
        /// </summary>
        public static FrmProgressMessage frmProgress;

        /// <summary>
        /// Clears ApplicationFile and touches nothing else. The ids, the connection record and the
        /// progress window keep their values.
        /// </summary>
        public static void init()
        {
            ApplicationFile = "";
        }

        /// <summary>
        /// Appends one pipe-separated line to a file named ErrorLogs, with no extension, inside
        /// ApplicationDocFilePath. The timestamp comes from ToShortDateString, so it carries only
        /// the date in the current culture's format. For example, ("Usb", "Open", "3", "timeout")
        /// writes "&lt;date&gt; | Usb | Open | 3 | timeout" followed by a newline.
        /// </summary>
        public static void SaveLogsFile(string Categoria, string Function, string Index, string ErrorText)
        {
            string CurrentTime = System.DateTime.Now.ToShortDateString();
            // Directory.CreateDirectory builds every missing level of the path. AppendAllText
            // would throw if the folder did not exist, but it creates the file itself when only
            // the file is missing.
            if (Directory.Exists(ApplicationDocFilePath) == false)
            {
                Directory.CreateDirectory(ApplicationDocFilePath);
            }
            System.IO.File.AppendAllText(
                System.IO.Path.Combine(
                    ApplicationDocFilePath,
                    "ErrorLogs"
                ), CurrentTime + " | " + Categoria + " | " + Function + " | " + Index + " | " + ErrorText + "\n"
            );
        }

        /// <summary>
        /// Groups model codes into broad families. The seven IMX variants give IMX, the three
        /// INFINITE variants give INFINITE and the three GATE variants give GATE. Any other code,
        /// including codes not defined in enumPeriferiche, gives ALTRO. XPANEL and SOLO are never
        /// returned here.
        /// </summary>
        public static EnumTipoDevice TipoCentrale(int modello)
        {
            // C# allows an int to be cast to an enum even when no member has that value, so an
            // unknown model code just falls through to the default branch.
            switch ((enumPeriferiche)modello)
            {
                case enumPeriferiche.IMX:
                    return EnumTipoDevice.IMX;
                case enumPeriferiche.IMX_PRO:
                    return EnumTipoDevice.IMX;
                case enumPeriferiche.IMX_LITE:
                    return EnumTipoDevice.IMX;
                case enumPeriferiche.IMX_M:
                    return EnumTipoDevice.IMX;
                case enumPeriferiche.IMX_LITE_PLUS:
                    return EnumTipoDevice.IMX;
                case enumPeriferiche.IMX_LITE_PLUS_DISPLAY:
                    return EnumTipoDevice.IMX;
                case enumPeriferiche.IMX_PRO_MS:
                    return EnumTipoDevice.IMX;
                case enumPeriferiche.INFINITE_CP24:
                    return EnumTipoDevice.INFINITE;
                case enumPeriferiche.INFINITE_CP128:
                    return EnumTipoDevice.INFINITE;
                case enumPeriferiche.INFINITE_CP3000:
                    return EnumTipoDevice.INFINITE;
                case enumPeriferiche.GATE_X1:
                    return EnumTipoDevice.GATE;
                case enumPeriferiche.GATE_X1_ML:
                    return EnumTipoDevice.GATE;
                case enumPeriferiche.GATE_X2:
                    return EnumTipoDevice.GATE;
                default:
                    return EnumTipoDevice.ALTRO;
            }
        }

        /// <summary>
        /// Compares a major.revision pair against a minimum. A higher major number wins whatever
        /// the revision is, and the revision matters only when the majors are equal. For example,
        /// with a minimum of 3.4: 4.0 gives true, 3.4 gives true, 3.3 gives false and 2.9 gives
        /// false.
        /// </summary>
        public static bool IsFirmwareUpdated(int DeviceFirmware, int DeviceRevision, int MinFirmware, int MinRevision)
        {
            if(DeviceFirmware > MinFirmware)
            {
                return true;
            }
            else if((DeviceFirmware == MinFirmware) && (DeviceRevision >= MinRevision))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a protocol number into a label. Zero gives an empty string, 64 and 65 have fixed
        /// texts, and any other value is printed in lowercase hex after the custom prefix, so 255
        /// gives "...: ff".
        /// </summary>
        public static string GetWlinkProtocol(int protocol)
        {
            return protocol switch
            {
                0 => "",
                64 => $"MICROLOGIC WLINK PROTOCOL",
                65 => $"ESD WLINK PROTOCOL",
                _ => $"CUSTOM WLINK PROTOCOL: {protocol:x}",
            };
        }

        #region THEME



        /// <summary>
        /// The parameter is named Theme and hides the static int field of the same name, so calling
        /// this changes only the HandyControl application theme and leaves the field untouched.
        /// </summary>
        public static void ImpostaTema(EnumThemeMode Theme = EnumThemeMode.LIGHT)
        {
            if (Theme == EnumThemeMode.LIGHT)
            {
                HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ApplicationTheme.Light;
            }
            else
            {
                HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ApplicationTheme.Dark;
            }
        }

        #endregion

        #region SHOW MESSAGE/WAIT/CHECK

        /// <summary>
        /// Dispatcher.Invoke runs the modal box on the UI thread, so this can be called from a
        /// worker thread. The caller stays blocked until the user closes the box, because Invoke is
        /// synchronous.
        /// </summary>
        public static void ShowMessage(string text, bool imgWarning = false)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (imgWarning)
                {
                    System.Windows.MessageBox.Show(text, "Omnia Northwind", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    System.Windows.MessageBox.Show(text, "Omnia Northwind", MessageBoxButton.OK);
                }
            });
        }

        /// <summary>
        /// Creates and shows the window directly, without the Dispatcher. WPF requires windows to
        /// be created on the UI thread, so callers must already be on it. Autoclose is passed
        /// straight to the window.
        /// </summary>
        public static void ShowTimedCheck(float Autoclose = 2.0f)
        {
            FrmMessage msg = new FrmMessage("", "", Autoclose);
            msg.Show();
        }

        /// <summary>
        /// Like ShowTimedCheck, this runs without the Dispatcher, so it must be called from the UI
        /// thread. Testo defaults to an empty message.
        /// </summary>
        public static void ShowTimedError(string Testo = "", float Autoclose = 4.0f)
        {
            FrmMessageError msg = new FrmMessageError(Testo, Autoclose);
            msg.Show();
        }

        /// <summary>
        /// Reuses the shared window when one exists and only replaces its texts, so calling this
        /// twice updates one window rather than opening two. Show on a window that is already
        /// visible has no further effect.
        /// </summary>
        public static void ShowProgress(string Titolo, string Descrizione = "")
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (frmProgress == null)
                {
                    // A new window is needed after HideProgress, because a WPF window that has
                    // been closed cannot be shown again.
                    frmProgress = new FrmProgressMessage("", "");
                }
                frmProgress.Titolo = Titolo;
                frmProgress.Descrizione = Descrizione;

                frmProgress.Show();
            });
        }

        /// <summary>
        /// Changes only the description of the open progress window. When none is open, it first
        /// calls ShowProgress. Dispatcher.Invoke from a call already on the UI thread runs at once,
        /// so frmProgress is set before the next line reads it.
        /// </summary>
        public static void UpdateProgress(string Descrizione)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (frmProgress == null)
                {
                    ShowProgress(Descrizione);
                }

                frmProgress.Descrizione = Descrizione;
            });
        }

        /// <summary>
        /// Safe to call when nothing is open: the null check makes it do nothing. Setting the field
        /// to null afterwards makes the next ShowProgress build a new window.
        /// </summary>
        public static void HideProgress()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (frmProgress == null)
                {
                    return;
                }
                frmProgress.Close();
                frmProgress = null;
                // Forces a full garbage collection on the UI thread after the window is released,
                // which can pause the interface for a moment.
                GC.Collect();
            });
        }

        #endregion



        #region Immagini

        /// <summary>
        /// Chooses the picture for a control panel model. All BitmapImage property writes between
        /// BeginInit and EndInit are applied together at EndInit. Three picture files cover the
        /// listed models, and any other code shows the same general panel picture that IMX_PRO
        /// uses.
        /// </summary>
        public static BitmapImage ImmagineCentrale(int modello)
        {
            enumPeriferiche type = (enumPeriferiche)modello;
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            switch (type)
            {
                case enumPeriferiche.IMX:
                    bitmapImage.UriSource = new Uri("/Img/iMX_Plus_toon_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.IMX_PRO:
                    bitmapImage.UriSource = new Uri("/Img/centrale_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.IMX_LITE:
                    bitmapImage.UriSource = new Uri("/Img/iMX_Plus_toon_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.IMX_M:
                    bitmapImage.UriSource = new Uri("/Img/centrale_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.IMX_LITE_PLUS:
                    bitmapImage.UriSource = new Uri("/Img/iMX_Plus_toon_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.IMX_LITE_PLUS_DISPLAY:
                    bitmapImage.UriSource = new Uri("/Img/iMX_Plus_toon_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.IMX_PRO_MS:
                    bitmapImage.UriSource = new Uri("/Img/centrale_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.INFINITE_CP24:
                    bitmapImage.UriSource = new Uri("/Img/Infinite_toon_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.INFINITE_CP128:
                    bitmapImage.UriSource = new Uri("/Img/Infinite_toon_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.INFINITE_CP3000:
                    bitmapImage.UriSource = new Uri("/Img/Infinite_toon_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GATE_X1:
                    bitmapImage.UriSource = new Uri("/Img/Gate_toon_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GATE_X2:
                    bitmapImage.UriSource = new Uri("/Img/Gate_toon_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GATE_X1_ML:
                    bitmapImage.UriSource = new Uri("/Img/Gate_toon_256.png", UriKind.RelativeOrAbsolute);
                    break;
                default:
                    bitmapImage.UriSource = new Uri("/Img/centrale_256.png", UriKind.RelativeOrAbsolute);
                    break;
            }
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Chooses the picture for a peripheral model. Variants of the same product (RS, WLINK, DT,
        /// AMK and so on) share one picture. Codes not listed, including those of control panels,
        /// show the default logo image.
        /// </summary>
        public static BitmapImage ImmaginePeriferica(int modello)
        {
            enumPeriferiche periferica = (enumPeriferiche)modello;
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            switch (periferica)
            {
                case enumPeriferiche.MISTRAL_RS:
                    bitmapImage.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.MISTRAL_RS_AMK:
                    bitmapImage.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.MISTRAL_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.MISTRAL_WLINK_DT:
                    bitmapImage.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.MISTRAL_WLINK_DT_AMK:
                    bitmapImage.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.MISTRAL_WLINK_PIR_AMK:
                    bitmapImage.UriSource = new Uri("/Img/Mistral_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GHIBLI_RS:
                    bitmapImage.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GHIBLI_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GHIBLI_WLINK_DT:
                    bitmapImage.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GHIBLI_WLINK_DT_AMK:
                    bitmapImage.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GHIBLI_WLINK_PIR_AMK:
                    bitmapImage.UriSource = new Uri("/Img/Ghibli_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.ORION_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Orion_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.ORION_WLINK_DT:
                    bitmapImage.UriSource = new Uri("/Img/Orion_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.VEGA_RS:
                    bitmapImage.UriSource = new Uri("/Img/Vega_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.VEGA_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Vega_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.VEGA_DUAL_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Vega_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.FULLDOOR:
                    bitmapImage.UriSource = new Uri("/Img/Fulldoor_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.MINIDOOR:
                    bitmapImage.UriSource = new Uri("/Img/Minidoor_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.MICRODOOR:
                    bitmapImage.UriSource = new Uri("/Img/Microdoor_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.MICRODOOR_SX:
                    bitmapImage.UriSource = new Uri("/Img/Microdoor_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.UNIGUARD:
                    bitmapImage.UriSource = new Uri("/Img/Uniguard_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.SENSE:
                    bitmapImage.UriSource = new Uri("/Img/Sense_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.NEMO_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/NEmo_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.SIRIO_RS:
                    bitmapImage.UriSource = new Uri("/Img/Sirio_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.SIRIO_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Sirio_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.SENTINEL_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Sentinel_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.SENTINEL_I_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Sentinel_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.SENTINEL_RS:
                    bitmapImage.UriSource = new Uri("/Img/Sentinel_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.SENTINEL_IRS:
                    bitmapImage.UriSource = new Uri("/Img/Sentinel_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.INNOVA_RS:
                    bitmapImage.UriSource = new Uri("/Img/Innova.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.INNOVA_RS_HID:
                    bitmapImage.UriSource = new Uri("/Img/Innova.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.INNOVA_OUTDOOR_RS_ST:
                    bitmapImage.UriSource = new Uri("/Img/InnovaOutdoor_std.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.INNOVA_OUTDOOR_RS_WA:
                    bitmapImage.UriSource = new Uri("/Img/InnovaOutdoor_std.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.INNOVA_OUTDOOR_RS_OST:
                    bitmapImage.UriSource = new Uri("/Img/InnovaOutdoor_std.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.INNOVA_OUTDOOR_RS_OWA:
                    bitmapImage.UriSource = new Uri("/Img/InnovaOutdoor_std.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GEMINI_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Gemini_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GEMINI_RS:
                    bitmapImage.UriSource = new Uri("/Img/Gemini_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.BORA_RS:
                    bitmapImage.UriSource = new Uri("/Img/Bora_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.BORA_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Bora_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.BORA_DUAL_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Bora_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.OBSERVER:
                    bitmapImage.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.OBSERVER_AMK:
                    bitmapImage.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.OBSERVER_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.OBSERVER_DUAL_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.OBSERVER_DUAL_WLINK_AMK:
                    bitmapImage.UriSource = new Uri("/Img/Observer_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GUARDIAN_RS:
                    bitmapImage.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GUARDIAN:
                    bitmapImage.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GUARDIAN_OBS_ID:
                    bitmapImage.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GUARDIAN_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.GUARDIAN_OBS_WLINK_ID:
                    bitmapImage.UriSource = new Uri("/Img/Guardian_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.VOX_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Vox_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.BEEP_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Beep_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.EVO_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Evo_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.FLY_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Fly_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.VISION_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/Vision_toon_noborder.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.APE_WLINK:
                    bitmapImage.UriSource = new Uri("/Img/ape_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                case enumPeriferiche.APE_WLINK_PROXY:
                    bitmapImage.UriSource = new Uri("/Img/ape_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                default:
                    bitmapImage.UriSource = new Uri("/Img/Logo_ZENLELIX_White.png", UriKind.RelativeOrAbsolute);
                    break;
            }
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Status 0, 1 and 2 each have their own sensor icon, and any other value, negative ones
        /// included, shows the unknown-sensor icon.
        /// </summary>
        public static BitmapImage ImmagineStatoLineaCanale(int stato)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            switch (stato)
            {
                case 0:
                    bitmapImage.UriSource = new Uri("/Img/sensor_attivo_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case 1:
                    bitmapImage.UriSource = new Uri("/Img/sensor_escluso_256.png", UriKind.RelativeOrAbsolute);
                    break;
                case 2:
                    bitmapImage.UriSource = new Uri("/Img/sensor_adjust_256.png", UriKind.RelativeOrAbsolute);
                    break;
                default:
                    bitmapImage.UriSource = new Uri("/Img/sensor_unknown_256.png", UriKind.RelativeOrAbsolute);
                    break;
            }
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// The path may be relative or absolute, and it is used as given, without any check. The
        /// image loads from that location at EndInit.
        /// </summary>
        public static BitmapImage LoadImageFromPath(string Path)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(Path, UriKind.RelativeOrAbsolute);
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Line types 0, 1, 2 and 4 share the standard picture and only type 3 has a different one.
        /// Any other value shows the unknown-sensor icon.
        /// </summary>
        public static BitmapImage ImmagineTipoLinea(int Tipo)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            switch (Tipo)
            {
                case 0:
                    bitmapImage.UriSource = new Uri("/Img/io_std.png", UriKind.RelativeOrAbsolute);
                    break;
                case 1:
                    bitmapImage.UriSource = new Uri("/Img/io_std.png", UriKind.RelativeOrAbsolute);
                    break;
                case 2:
                    bitmapImage.UriSource = new Uri("/Img/io_std.png", UriKind.RelativeOrAbsolute);
                    break;
                case 3:
                    bitmapImage.UriSource = new Uri("/Img/io_dac.png", UriKind.RelativeOrAbsolute);
                    break;
                case 4:
                    bitmapImage.UriSource = new Uri("/Img/io_std.png", UriKind.RelativeOrAbsolute);
                    break;

                default:
                    bitmapImage.UriSource = new Uri("/Img/sensor_unknown_256.png", UriKind.RelativeOrAbsolute);
                    break;
            }
            bitmapImage.EndInit();

            return bitmapImage;
        }

        /// <summary>
        /// Only the three top bits decide the picture, checked from bit 31 downwards, so the
        /// highest set bit wins. Bits 31 and 30 both give the proxy picture, bit 29 gives the radio
        /// picture and everything else gives the numeric picture. For example, 0xA0000000 shows the
        /// proxy picture.
        /// </summary>
        public static BitmapImage ImmagineTipoCodice(uint tipo)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            if ((tipo & 0x80000000u) != 0)
            {
                bitmapImage.UriSource = new Uri("/Img/zenlelix_code_proxy_256.png", UriKind.RelativeOrAbsolute);
            }
            else if ((tipo & 0x40000000u) != 0)
            {
                bitmapImage.UriSource = new Uri("/Img/zenlelix_code_proxy_256.png", UriKind.RelativeOrAbsolute);
            }
            else if ((tipo & 0x20000000u) != 0)
            {
                bitmapImage.UriSource = new Uri("/Img/zenlelix_code_radio_256.png", UriKind.RelativeOrAbsolute);
            }
            else
            {
                bitmapImage.UriSource = new Uri("/Img/zenlelix_code_numeric_256.png", UriKind.RelativeOrAbsolute);
            }
            bitmapImage.EndInit();

            return bitmapImage;
        }

        /// <summary>
        /// Types 1, 2 and 3 have their own pictures. Any other type shows the unknown icon.
        /// </summary>
        public static BitmapImage ImmagineTerminale(int Tipo)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            switch (Tipo)
            {
                case 1:
                    bitmapImage.UriSource = new Uri("/Img/Vision_toon_noborder.png", UriKind.RelativeOrAbsolute);
                    break;
                case 2:
                    bitmapImage.UriSource = new Uri("/Img/Starlight_toon_bg.png", UriKind.RelativeOrAbsolute);
                    break;
                case 3:
                    bitmapImage.UriSource = new Uri("/Img/smallreader_toon.png", UriKind.RelativeOrAbsolute);
                    break;
                default:
                    bitmapImage.UriSource = new Uri("/Img/sensor_unknown_256.png", UriKind.RelativeOrAbsolute);
                    break;
            }
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Returns the 32-pixel LED icon for the on or off state.
        /// </summary>
        public static BitmapImage ImmagineLed(bool Acceso)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            if (Acceso)
                bitmapImage.UriSource = new Uri("/Img/led_on_32.png", UriKind.RelativeOrAbsolute);
            else
                bitmapImage.UriSource = new Uri("/Img/led_off_32.png", UriKind.RelativeOrAbsolute);

            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Returns the lit or unlit bulb icon for the given state.
        /// </summary>
        public static BitmapImage ImmagineLampadina(bool Acceso)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            if (Acceso)
                bitmapImage.UriSource = new Uri("/Img/icons8-luce-accesa-100.png", UriKind.RelativeOrAbsolute);
            else
                bitmapImage.UriSource = new Uri("/Img/icons8-luce-spenta-100.png", UriKind.RelativeOrAbsolute);

            bitmapImage.EndInit();
            return bitmapImage;
        }

        #endregion

        #region DETECTOR PROPERTIES

        /// <summary>
        /// True for six models: FULLDOOR, VEGA_WLINK, VEGA_DUAL_WLINK, MICRODOOR, MICRODOOR_SX and
        /// RSBLOCK. Every other value, undefined ones included, gives false.
        /// </summary>
        public static bool DetectorHasC1C2(byte DetectorId)
        {
            // Cases stacked without statements share the single return true. Values that match
            // none of them leave the switch and reach return false.
            switch ((enumPeriferiche)DetectorId)
            {
                case enumPeriferiche.FULLDOOR:
                case enumPeriferiche.VEGA_WLINK:
                case enumPeriferiche.VEGA_DUAL_WLINK:
                case enumPeriferiche.MICRODOOR:
                case enumPeriferiche.MICRODOOR_SX:
                case enumPeriferiche.RSBLOCK:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True for nine models: the four AMK variants, SIRIO_WLINK, SENTINEL_WLINK, SENSE,
        /// FULLDOOR and MINIDOOR. The local variable has the same name as the enum type, and C#
        /// still resolves the member accesses to the type.
        /// </summary>
        public static bool DetectorHasMems(byte DetectorId)
        {
            enumPeriferiche enumPeriferiche = (enumPeriferiche)DetectorId;
            if (enumPeriferiche == enumPeriferiche.MISTRAL_WLINK_DT_AMK || enumPeriferiche == enumPeriferiche.MISTRAL_WLINK_PIR_AMK)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.GHIBLI_WLINK_DT_AMK || enumPeriferiche == enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.SIRIO_WLINK || enumPeriferiche == enumPeriferiche.SENTINEL_WLINK)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.SENSE)
            {
                return true;
            }
            if(enumPeriferiche == enumPeriferiche.FULLDOOR || enumPeriferiche == enumPeriferiche.MINIDOOR)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same set as DetectorHasMems except MINIDOOR, so eight models give true. Adding
        /// a model here does not change the other capability checks.
        /// </summary>
        public static bool DetectorHasAntimask(byte DetectorId)
        {
            enumPeriferiche enumPeriferiche = (enumPeriferiche)DetectorId;
            if (enumPeriferiche == enumPeriferiche.MISTRAL_WLINK_DT_AMK || enumPeriferiche == enumPeriferiche.MISTRAL_WLINK_PIR_AMK)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.GHIBLI_WLINK_DT_AMK || enumPeriferiche == enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.SIRIO_WLINK || enumPeriferiche == enumPeriferiche.SENTINEL_WLINK)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.SENSE)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.FULLDOOR)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A smaller set: the four AMK variants plus SIRIO_WLINK and SENTINEL_WLINK, six models in
        /// all. SENSE, FULLDOOR and MINIDOOR give false here even though they pass DetectorHasMems.
        /// </summary>
        public static bool DetectorHasVibro(byte DetectorId)
        {
            enumPeriferiche enumPeriferiche = (enumPeriferiche)DetectorId;
            if (enumPeriferiche == enumPeriferiche.MISTRAL_WLINK_DT_AMK || enumPeriferiche == enumPeriferiche.MISTRAL_WLINK_PIR_AMK)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.GHIBLI_WLINK_DT_AMK || enumPeriferiche == enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.SIRIO_WLINK || enumPeriferiche == enumPeriferiche.SENTINEL_WLINK)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for nine models: the five OBSERVER variants, the two INNOVA_OUTDOOR variants ending
        /// in OST and OWA, and the two GUARDIAN_OBS variants. Other INNOVA_OUTDOOR and GUARDIAN
        /// variants give false.
        /// </summary>
        public static bool DetectorHasCamera(byte DetectorId)
        {
            enumPeriferiche enumPeriferiche = (enumPeriferiche)DetectorId;
            if (enumPeriferiche == enumPeriferiche.OBSERVER_WLINK || enumPeriferiche == enumPeriferiche.OBSERVER_DUAL_WLINK)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.INNOVA_OUTDOOR_RS_OST || enumPeriferiche == enumPeriferiche.INNOVA_OUTDOOR_RS_OWA)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.GUARDIAN_OBS_ID || enumPeriferiche == enumPeriferiche.GUARDIAN_OBS_WLINK_ID)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.OBSERVER)
            {
                return true;
            }
            if (enumPeriferiche == enumPeriferiche.OBSERVER_AMK || enumPeriferiche == enumPeriferiche.OBSERVER_DUAL_WLINK_AMK)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Strings in html

        /// <summary>
        /// Builds an eight-character mask in which bits 1 to 8 show as digits 1 to 8 and clear bits
        /// show as '-'. Bit 0 and bits above 8 are ignored. For example, 0x0006 has bits 1 and 2
        /// set and gives "12------", and 0x0001 gives "--------".
        /// </summary>
        public static string GetGruppiString(uint Gruppi)
        {
            string Temp = "";

            if ((Gruppi & 2) != 0)
                Temp += "1";
            else
                Temp += "-";
            if ((Gruppi & 4) != 0)
                Temp += "2";
            else
                Temp += "-";
            if ((Gruppi & 8) != 0)
                Temp += "3";
            else
                Temp += "-";
            if ((Gruppi & 16) != 0)
                Temp += "4";
            else
                Temp += "-";
            if ((Gruppi & 32) != 0)
                Temp += "5";
            else
                Temp += "-";
            if ((Gruppi & 64) != 0)
                Temp += "6";
            else
                Temp += "-";
            if ((Gruppi & 128) != 0)
                Temp += "7";
            else
                Temp += "-";
            if ((Gruppi & 256) != 0)
                Temp += "8";
            else
                Temp += "-";

            return Temp;
        }

        /// <summary>
        /// Shows the zero-based index as a one-based number, so 0 gives "Gruppo 1". The addition is
        /// unsigned, so uint.MaxValue wraps to 0 in the default unchecked context.
        /// </summary>
        public static string GetGroupName(uint Index)
        {
            string Temp = "Gruppo " + (Index + 1);
            return Temp;
        }

        /// <summary>
        /// Eight positions for bits 0 to 7: bit 0 shows 'I', bit 1 shows 'E' and bits 2 to 7 show
        /// '1' to '6'. Higher bits are ignored. For example, 0x05 has bits 0 and 2 set and gives
        /// "I-1-----".
        /// </summary>
        public static string GetUsciteString(int Uscite)
        {
            string Temp = "";

            if ((Uscite & 0x01) != 0)
                Temp += "I";
            else
                Temp += "-";
            if ((Uscite & 0x02) != 0)
                Temp += "E";
            else
                Temp += "-";
            if ((Uscite & 0x04) != 0)
                Temp += "1";
            else
                Temp += "-";
            if ((Uscite & 0x08) != 0)
                Temp += "2";
            else
                Temp += "-";
            if ((Uscite & 0x10) != 0)
                Temp += "3";
            else
                Temp += "-";
            if ((Uscite & 0x20) != 0)
                Temp += "4";
            else
                Temp += "-";
            if ((Uscite & 0x40) != 0)
                Temp += "5";
            else
                Temp += "-";
            if ((Uscite & 0x80) != 0)
                Temp += "6";
            else
                Temp += "-";
            return Temp;
        }

        /// <summary>
        /// Sixteen positions for bits 0 to 15, where set bit n shows the hex digit of n and a clear
        /// bit shows '-'. For example, 0x0101 has bits 0 and 8 set and gives "0-------8-------".
        /// Bits above 15 are ignored.
        /// </summary>
        public static string GetUsciteRemString(int Uscite)
        {
            string Temp = "";

            if ((Uscite & 0x01) != 0)
                Temp += "0";
            else
                Temp += "-";
            if ((Uscite & 0x02) != 0)
                Temp += "1";
            else
                Temp += "-";
            if ((Uscite & 0x04) != 0)
                Temp += "2";
            else
                Temp += "-";
            if ((Uscite & 0x08) != 0)
                Temp += "3";
            else
                Temp += "-";
            if ((Uscite & 0x10) != 0)
                Temp += "4";
            else
                Temp += "-";
            if ((Uscite & 0x20) != 0)
                Temp += "5";
            else
                Temp += "-";
            if ((Uscite & 0x40) != 0)
                Temp += "6";
            else
                Temp += "-";
            if ((Uscite & 0x80) != 0)
                Temp += "7";
            else
                Temp += "-";
            if ((Uscite & 0x100) != 0)
                Temp += "8";
            else
                Temp += "-";
            if ((Uscite & 0x200) != 0)
                Temp += "9";
            else
                Temp += "-";
            if ((Uscite & 0x400) != 0)
                Temp += "A";
            else
                Temp += "-";
            if ((Uscite & 0x800) != 0)
                Temp += "B";
            else
                Temp += "-";
            if ((Uscite & 0x1000) != 0)
                Temp += "C";
            else
                Temp += "-";
            if ((Uscite & 0x2000) != 0)
                Temp += "D";
            else
                Temp += "-";
            if ((Uscite & 0x4000) != 0)
                Temp += "E";
            else
                Temp += "-";
            if ((Uscite & 0x8000) != 0)
                Temp += "F";
            else
                Temp += "-";
            return Temp;
        }

        /// <summary>
        /// Seven positions for bits 0 to 6, with letters L M M G V S D in that order. Bits 1 and 2
        /// both print 'M', so the position in the string is what tells them apart. For example,
        /// 0x41 gives "L-----D".
        /// </summary>
        public static string GetGiorniString(int Giorni)
        {
            string Temp = "";

            if ((Giorni & 0x01) != 0)
                Temp += "L";
            else
                Temp += "-";
            if ((Giorni & 0x02) != 0)
                Temp += "M";
            else
                Temp += "-";
            if ((Giorni & 0x04) != 0)
                Temp += "M";
            else
                Temp += "-";
            if ((Giorni & 0x08) != 0)
                Temp += "G";
            else
                Temp += "-";
            if ((Giorni & 0x10) != 0)
                Temp += "V";
            else
                Temp += "-";
            if ((Giorni & 0x20) != 0)
                Temp += "S";
            else
                Temp += "-";
            if ((Giorni & 0x40) != 0)
                Temp += "D";
            else
                Temp += "-";
            return Temp;

        }

        #endregion

        #region OTHER
        /// <summary>
        /// Uses the same top-bit order as ImmagineTipoCodice, so the label and the picture always
        /// agree. Bit 31 gives "Proxy", bit 30 "Keeloq", bit 29 "Crypto" and anything else
        /// "Numerico". 0xC0000000 gives "Proxy" because bit 31 is tested first.
        /// </summary>
        public static string TipoCodice(uint tipo)
        {
            string desc = "";
            if ((tipo & 0x80000000u) != 0)
            {
                desc = "Proxy";
            }
            else if ((tipo & 0x40000000u) != 0)
            {
                desc = "Keeloq";
            }
            else if ((tipo & 0x20000000u) != 0)
            {
                desc = "Crypto";
            }
            else
            {
                desc = "Numerico";
            }
            return desc;
        }
        #endregion

        #region CODICE

        /// <summary>
        /// Packs decimal digits into 4-bit nibbles on top of an all-ones start value. Characters
        /// other than '0' to '9' are skipped. For example, "12a3" shifts in 1, 2 and 3 and gives
        /// 0xFFFFF123. An empty string gives 0xFFFFFFFF. Past eight digits the earliest nibbles are
        /// shifted out, and a null string throws on Length.
        /// </summary>
        public static uint GetCodiceFromString(string code)
        {
            char Txt;
            uint Value = 0xffffffff;
            for (int i = 0; i < code.Length; i++)
            {
                // Builds a new char array on every pass of the loop, so the work grows with the
                // square of the string length.
                Txt = code.ToCharArray()[i];
                if (Txt >= '0' && Txt <= '9')
                {
                    Value <<= 4;
                    Value |= (uint)(Txt - '0');
                }
            }
            return Value;
        }

        #endregion

        #region Controlli valori
        /// <summary>
        /// Both bounds are inclusive, so (5, 5, 5) gives true. When min is greater than max no
        /// value passes.
        /// </summary>
        public static bool CheckValueLimits(int val, int min, int max)
        {
            if (val >= min && val <= max)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// IsNumeric accepts forms such as "12.5" that int.TryParse then rejects, so those give
        /// false. A number too large for an int also fails TryParse. Only whole numbers that fit in
        /// an int are compared with the inclusive bounds.
        /// </summary>
        public static bool CheckValueLimits(string val, int min, int max)
        {
            if (Microsoft.VisualBasic.Information.IsNumeric(val))
            {
                if (!int.TryParse(val, out int temp))
                {
                    return false;
                }
                if (temp >= min && temp <= max)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Both bounds are inclusive. With the default minLen of 1 an empty string gives false, and
        /// a null string throws on Length.
        /// </summary>
        public static bool CheckStringLength(string val, int maxLen, int minLen = 1)
        {
            if (val.Length >= minLen && val.Length <= maxLen)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Used to fill fixed-width text. With addNullChar true, shorter strings are padded with
        /// '\0' up to maxLen characters, so "ab" with maxLen 4 becomes "ab\0\0". With addNullChar
        /// false, only the shortening step applies.
        /// </summary>
        public static string AdjustStringLength(string val, int maxLen, bool addNullChar = true)
        {
            if (val.Length > maxLen)
            {
                val = val.Substring(0, maxLen - 1);
            }
            if (addNullChar)
            {
                for (int i = val.Length; i < maxLen; i++)
                {
                    val += "\0";
                }
            }
            return val;
        }
        #endregion


        /// <summary>
        /// Model codes shared by the cast-and-switch helpers above. The numbering has gaps (117,
        /// 118, 120, 127 and others), and casting any int is still allowed, so an undefined code
        /// reaches the default branch of each lookup. Changing an existing number changes how
        /// stored or received codes are read.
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
            VOX_WLINK = 36,        //!< 36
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
            IPLUS_POWER = 47,        //!< 47
            SENSE = 48,
            INFOCEL_PLUS = 49,
            INFINITE_CP24 = 50,
            INFOCEL_PLUS_INFINITE = 51,
            OBSERVER_WLINK = 52,
            OBSERVER_DUAL_WLINK = 53,
            IPLUS_BOX = 54,        //!< 54
            ICONNECT = 55,
            MISTRAL_RS = 56,
            MISTRAL_RS_AMK = 57,
            SIRIO_RS = 58,
            SENTINEL_RS = 59,
            IMX_PRO = 60,
            NEMO_WLINK = 61,
            STARLIGHT = 62,
            INFINITE_CP3000 = 63,
            IPLUS_LAN = 64,        //!< 64
            GHIBLI_RS = 65,
            IMX_M = 66,
            IMX_LITE_PLUS = 67,        //!< 67
            IMX_LITE_PLUS_DISPLAY = 68,        //!< 68
            WIFI_BRIDGE = 69,        //!< 69
            IPLUS_BOX_DIN = 70,        //!< 70
            IPLUS_HID = 71,        //!< 71
            LANBUS = 72,
            MULTISENSOR = 73,
            REM_2M = 74,        //!< 74
            REM_2M_WLINK = 75,
            REM_1L = 76,
            ACCESS = 77,        //!< 77
            ACCESS_CODE = 78,
            OBSERVER = 79,
            OBSERVER_AMK = 80,
            IPLUS_OUT_DIN = 81,        //!< 81
            REM_6R = 82,
            IPLUS_OUT = 83,        //!< 83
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
            INNOVA_RS = 109,        //!< 109
            INNOVA_HID = 110,        //!< 110
            INNOVA_RS_HID = 111,
            BORA = 112,
            BORA_RS = 113,        //!< 113
            FLY = 114,        //!< 114
            FLY_RS = 115,        //!< 115
            BORA_WLINK = 116,
            MISTRAL_DRS = 119,        // 119
            GATE_X1 = 121,        //!< 121
            MICRODOOR_SX = 122,        //!< 122
            GATE_X2 = 123,        //!< 123
            FLY_WLINK = 124,        //!< 124
            BEEP_WLINK = 125,        //!< 125
            BORA_DUAL_WLINK = 126,        //!< 126
            GEMINI_RS = 128,        //!< 128
            GEMINI_WLINK = 129,        //!< 129
            GUARDIAN = 143,        //!< 143
            GUARDIAN_RS = 144,        //!< 144
            GUARDIAN_WLINK = 145,        //!< 145
            GUARDIAN_OBS_WLINK_ID = 146,        //!< 146
            GUARDIAN_OBS_ID = 147,        //!< 147
            GATE_X1_ML = 149,        //!< 149
            GUARDIAN_RS_WA = 151,        //!< 151
            GUARDIAN_WLINK_WA = 152,        //!< 152
            TABLET = 251,
        }

        /// <summary>
        /// Two parallel tables of 26 entries each, so index i pairs WlinkCodes[i] with
        /// WlinkLetter[i]. Both must keep the same length and order.
        /// </summary>
        public static ushort[] WlinkCodes = { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };
        /// <summary>
        /// Each letter ends with " - " so it can be placed directly in front of other text.
        /// </summary>
        public static string[] WlinkLetter = { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };

        /// <summary>
        /// Linear rescaling with inclusive input bounds. Any value outside them returns newMin
        /// instead of being clamped to the nearer end. For example, 5 mapped from 0..10 to 0..100
        /// gives 50, and 12 gives 0. When oldMin equals oldMax and value equals both, the division
        /// is 0 by 0 and the result is NaN.
        /// </summary>
        public static double MapValue(double value, double oldMin, double oldMax, double newMin, double newMax)
        {
            if (value < oldMin || value > oldMax)
            {
                return newMin;
            }
            return ((((value - oldMin) / (oldMax - oldMin)) * (newMax - newMin)) + newMin);
        }
    }

    /// <summary>
    /// Where the CryptoTwin's crypto code and synchro value stand in the dongle's reply header.
    /// </summary>
    public enum EnumJigPosition
    {
        Crypto_code = 15,
        Ram_crypto = 17
    }
}
