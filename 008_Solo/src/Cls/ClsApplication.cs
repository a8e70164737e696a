/*
 * Holds the program-wide state and the helpers that turn the panel's programming image into
 * display text and back. One Core instance, Centrale, is shared: the name, code, count and
 * free-slot helpers read and write its head and prog arrays in place, so they reflect whatever
 * image it holds at the moment of the call, and every write lands in that image. The message and
 * progress helpers marshal onto the UI thread through Dispatcher.Invoke, and the progress helpers
 * share one window through frmProgress. The phone-number and code helpers pair up as encoders and
 * decoders of packed nibble formats, and the event decoder maps a record's code and detail to a
 * text and a family through a fixed table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using iMX;

namespace Solo.Cls;

/// <summary>
/// What the whole program shares: the panel core (Centrale), the connection, the options read
/// from the settings, the progress and message windows, and the rules that turn the Solo Lite
/// programming image into the strings the pages show. A trimmed copy of ImxGate's
/// ClsApplication, on SoloLite.Programmazione.
/// </summary>
public static class ClsApplication
{
    /// <summary>
    /// Result of setSoloLiteEventStringWithEventCode: the text to show and the family used to
    /// filter it.
    /// </summary>
    public struct EventParseStruct
    {
        public string eventString;
        /// <summary>
        /// Family 0 when the event code is unknown; otherwise one of the EVT_ values, 1 to 8.
        /// </summary>
        public int EvtFamiliy;
    }
    /// <summary>
    /// Subfolder of the user's Documents folder where SaveLogsFile writes. The path is computed
    /// once, when the class is first used, and the folder is created only when a log line is
    /// written.
    /// </summary>
    public static string ApplicationDocFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZENLELIX Safe Living", "Solo");
    public static string ApplicationFile = "";
    public static bool EASY_MODE = false;
    public static int Theme = 0;  // 0=light, 1=dark
    public static bool LIVE_CHECK = true;
    public static byte[] ProgrammingBuffer;
    /// <summary>
    /// The only window used by ShowProgress, UpdateProgress and HideProgress; null means none is
    /// open. In this class it is touched only inside Dispatcher.Invoke, so it is read and changed
    /// on the UI thread.
    /// </summary>
    public static TorvaVo.FrmProgressMessage frmProgress;
    /// <summary>
    /// Created together with the class. The helpers below take Centrale.head, Centrale.prog and the
    /// Max counts from this field, so assigning a new Core here redirects all of them.
    /// </summary>
    public static SoloLite.Core Centrale = new SoloLite.Core();
    /// <summary>
    /// The values are those of the file header's ConnectionType byte. OFFLINE is pinned at 10.
    /// </summary>
    public enum EnumTipoConnessione { WIRED, RADIO_WLINK, TCP_IP, GPRS, ZENLELIX_CLOUD, OFFLINE = 10 };

    /// <summary>
    /// Held in the static TipoConnessione field below. Because it is a struct, code that copies it
    /// into a local and edits the copy leaves the shared value unchanged.
    /// </summary>
    public struct StructTipoConnessione
    {
        public EnumTipoConnessione TipoConnessione;
        public string CodiceUtente;
        public ushort IdSistemaWlink;
        public string UID;
        public string UIDPassword;
        public bool Set;
        public bool UsbPodOldVersionMode;
    }
    // UID and password start empty: the connection dialog shows them before any file sets them.
    public static StructTipoConnessione TipoConnessione = new StructTipoConnessione() { UID = "", UIDPassword = "" };


    /// <summary>
    /// Event families, as the event memory window filters them.
    /// </summary>
    public static int EVT_ALARM = 1;
    /// <summary>
    /// These are static fields, not constants, and the event table further down reads them while it
    /// is being built. C# runs static initializers in text order, so the fields must stay above
    /// that table, or every family in it would be built as 0.
    /// </summary>
    public static int EVT_SYSTEM_STATE = 2;
    public static int EVT_PROGRAMMING = 3;
    public static int EVT_TECHNICALS = 4;
    public static int EVT_VARIOUS = 5;
    public static int EVT_DEBUG = 6;
    public static int EVT_DETECTOR = 7;
    public static int EVT_USER = 8;

    #region MESSAGGI E PROGRESS
    /// <summary>
    /// Dispatcher.Invoke runs the box on the UI thread, so worker threads may call this.
    /// </summary>
    public static void ShowMessage(string text, bool imgWarning = false)
    {
        // Invoke waits for the delegate to finish, and MessageBox.Show is modal, so a worker
        // thread calling this stays blocked until the user closes the box.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (imgWarning)
                MessageBox.Show(text, "Solo Lite", MessageBoxButton.OK, MessageBoxImage.Warning);
            else
                MessageBox.Show(text, "Solo Lite", MessageBoxButton.OK);
        });
    }
    /// <summary>
    /// Like ShowMessage, this method and ShowTimedError build the window on the UI thread, so
    /// Core's and the dongle's workers may call them.
    /// </summary>
    public static void ShowTimedCheck(float Autoclose = 2)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Both texts are passed empty; only Autoclose is handed on to the window.
            TorvaVo.FrmMessage OK = new TorvaVo.FrmMessage("", "", Autoclose);
            // Show, unlike ShowDialog, returns at once, so Invoke and the caller carry on while
            // the window is still open.
            OK.Show();
        });
    }
    public static void ShowTimedError(string Testo = "", float Autoclose = 4)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            TorvaVo.FrmMessageError OK = new TorvaVo.FrmMessageError(Testo, Autoclose);
            OK.Show();
        });
    }
    /// <summary>
    /// Reuses the single frmProgress, so repeated calls retitle the open window.
    /// </summary>
    public static void ShowProgress(string Titolo, string Descrizione = "")
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // The window is created lazily on the first call. Later calls before HideProgress only
            // change the texts of that same window.
            if (frmProgress == null)
                frmProgress = new TorvaVo.FrmProgressMessage("", "");
            frmProgress.Titolo = Titolo;
            frmProgress.Descrizione = Descrizione;
            frmProgress.Show();
        });
    }
    public static void UpdateProgress(string Descrizione)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // When no window is open, the description is passed to ShowProgress as the title. The
            // nested Invoke runs inline because this code already runs on the UI thread, so
            // frmProgress is set by the time the next line runs.
            if (frmProgress == null)
                ShowProgress(Descrizione);
            frmProgress.Descrizione = Descrizione;
        });
    }
    public static void HideProgress()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (frmProgress == null)
                return;
            frmProgress.Close();
            // A closed WPF window cannot be shown again, so the field is cleared and the next
            // ShowProgress builds a new window.
            frmProgress = null;
        });
    }
    /// <summary>
    /// Appends one line "date | category | function | index | text" to the file "ErrorLogs" in
    /// the documents folder.
    /// </summary>
    public static void SaveLogsFile(string Categoria, string Function, string Index, string ErrorText)
    {
        // The folder is created first because File.AppendAllText creates a missing file but not a
        // missing directory.
        if (Directory.Exists(ApplicationDocFilePath) == false)
            Directory.CreateDirectory(ApplicationDocFilePath);

        string PathW = Path.Combine(ApplicationDocFilePath, "ErrorLogs");
        // ToShortDateString keeps only the date, so lines from the same day carry no time of day.
        // AppendAllText opens and closes the file for each line.
        File.AppendAllText(PathW, DateTime.Now.ToShortDateString() + " | " + Categoria + " | " + Function + " | " + Index + " | " + ErrorText + "\n");
    }
    #endregion

    #region IMMAGINI
    public static System.Windows.Media.Imaging.BitmapImage ImmaginePeriferica(int modello)
    {
        string img;
        // The int is cast to the enum without a check, so any value is accepted. Several models
        // share one picture, and a value with no case here gets the logo picture.
        switch ((Utils.enumPeriferiche)modello)
        {
            case Utils.enumPeriferiche.MISTRAL_RS:
            case Utils.enumPeriferiche.MISTRAL_RS_AMK:
            case Utils.enumPeriferiche.MISTRAL_WLINK:
            case Utils.enumPeriferiche.MISTRAL_WLINK_DT:
            case Utils.enumPeriferiche.MISTRAL_WLINK_DT_AMK:
            case Utils.enumPeriferiche.MISTRAL_WLINK_PIR_AMK:
                img = "/Img/Mistral_toon.png"; break;
            case Utils.enumPeriferiche.GHIBLI_RS:
            case Utils.enumPeriferiche.GHIBLI_WLINK:
            case Utils.enumPeriferiche.GHIBLI_WLINK_DT:
            case Utils.enumPeriferiche.GHIBLI_WLINK_DT_AMK:
            case Utils.enumPeriferiche.GHIBLI_WLINK_PIR_AMK:
                img = "/Img/Ghibli_toon.png"; break;
            case Utils.enumPeriferiche.ORION_WLINK:
            case Utils.enumPeriferiche.ORION_WLINK_DT:
                img = "/Img/Orion_toon.png"; break;
            case Utils.enumPeriferiche.VEGA_RS:
            case Utils.enumPeriferiche.VEGA_WLINK:
            case Utils.enumPeriferiche.VEGA_DUAL_WLINK:
                img = "/Img/Vega_toon.png"; break;
            case Utils.enumPeriferiche.FULLDOOR:
                img = "/Img/Fulldoor_toon.png"; break;
            case Utils.enumPeriferiche.MINIDOOR:
                img = "/Img/Minidoor_toon.png"; break;
            case Utils.enumPeriferiche.MICRODOOR:
            case Utils.enumPeriferiche.MICRODOOR_SX:
                img = "/Img/Microdoor_toon.png"; break;
            case Utils.enumPeriferiche.UNIGUARD:
                img = "/Img/Uniguard_toon.png"; break;
            case Utils.enumPeriferiche.SENSE:
                img = "/Img/Sense_toon.png"; break;
            case Utils.enumPeriferiche.NEMO_WLINK:
                img = "/Img/NEmo_toon.png"; break;
            case Utils.enumPeriferiche.SIRIO_RS:
            case Utils.enumPeriferiche.SIRIO_WLINK:
                img = "/Img/Sirio_toon.png"; break;
            case Utils.enumPeriferiche.SENTINEL_WLINK:
            case Utils.enumPeriferiche.SENTINEL_I_WLINK:
            case Utils.enumPeriferiche.SENTINEL_RS:
            case Utils.enumPeriferiche.SENTINEL_IRS:
                img = "/Img/Sentinel_toon.png"; break;
            case Utils.enumPeriferiche.INNOVA_RS:
            case Utils.enumPeriferiche.INNOVA_RS_HID:
                img = "/Img/Innova.png"; break;
            case Utils.enumPeriferiche.INNOVA_OUTDOOR_RS_ST:
            case Utils.enumPeriferiche.INNOVA_OUTDOOR_RS_WA:
            case Utils.enumPeriferiche.INNOVA_OUTDOOR_RS_OST:
            case Utils.enumPeriferiche.INNOVA_OUTDOOR_RS_OWA:
                img = "/Img/InnovaOutdoor_std.png"; break;
            case Utils.enumPeriferiche.GEMINI_WLINK:
            case Utils.enumPeriferiche.GEMINI_RS:
                img = "/Img/Gemini_toon.png"; break;
            case Utils.enumPeriferiche.BORA_RS:
            case Utils.enumPeriferiche.BORA_WLINK:
            case Utils.enumPeriferiche.BORA_DUAL_WLINK:
                img = "/Img/Bora_toon.png"; break;
            case Utils.enumPeriferiche.OBSERVER:
            case Utils.enumPeriferiche.OBSERVER_AMK:
            case Utils.enumPeriferiche.OBSERVER_WLINK:
            case Utils.enumPeriferiche.OBSERVER_DUAL_WLINK:
            case Utils.enumPeriferiche.OBSERVER_DUAL_WLINK_AMK:
                img = "/Img/Observer_toon.png"; break;
            case Utils.enumPeriferiche.GUARDIAN_RS:
            case Utils.enumPeriferiche.GUARDIAN:
            case Utils.enumPeriferiche.GUARDIAN_OBS_ID:
            case Utils.enumPeriferiche.GUARDIAN_WLINK:
            case Utils.enumPeriferiche.GUARDIAN_OBS_WLINK_ID:
                img = "/Img/Guardian_toon.png"; break;
            case Utils.enumPeriferiche.VOX_WLINK:
                img = "/Img/Vox_toon.png"; break;
            case Utils.enumPeriferiche.BEEP_WLINK:
                img = "/Img/Beep_toon.png"; break;
            case Utils.enumPeriferiche.EVO_WLINK:
                img = "/Img/Evo_toon.png"; break;
            case Utils.enumPeriferiche.FLY_WLINK:
                img = "/Img/Fly_toon.png"; break;
            case Utils.enumPeriferiche.VISION_WLINK:
                img = "/Img/Vision_toon_noborder.png"; break;
            case Utils.enumPeriferiche.APE_WLINK:
            case Utils.enumPeriferiche.APE_WLINK_PROXY:
                img = "/Img/ape_toon.png"; break;
            default:
                img = "/Img/Logo_ZENLELIX_White.png"; break;
        }
        return LoadImageFromPath(img);
    }
    public static System.Windows.Media.Imaging.BitmapImage ImmagineStatoLineaCanale(int stato)
    {
        // States 0, 1 and 2 each have their own picture; any other value, negatives included, gets
        // the fourth one.
        switch (stato)
        {
            case 0:
                return LoadImageFromPath("/Img/sensor_attivo_256.png");
            case 1:
                return LoadImageFromPath("/Img/sensor_escluso_256.png");
            case 2:
                return LoadImageFromPath("/Img/sensor_adjust_256.png");
            default:
                return LoadImageFromPath("/Img/sensor_unknown_256.png");
        }
    }
    public static System.Windows.Media.Imaging.BitmapImage LoadImageFromPath(string Path)
    {
        System.Windows.Media.Imaging.BitmapImage bmpResult = new System.Windows.Media.Imaging.BitmapImage();
        // BitmapImage only honours property changes made between BeginInit and EndInit, so
        // UriSource has to be set in between.
        bmpResult.BeginInit();
        // RelativeOrAbsolute lets the same method take the relative /Img/ paths used here as well
        // as a full URI.
        bmpResult.UriSource = new Uri(Path, UriKind.RelativeOrAbsolute);
        bmpResult.EndInit();
        return (bmpResult);
    }
    #endregion

    #region INFORMAZIONI CENTRALE
    /// <summary>
    /// Revisions below 10 get a leading zero: main 1 with revision 5 gives "1.05". A main version
    /// of 0 gives "##.##".
    /// </summary>
    public static string GetFwVersion()
    {
        if (Centrale.head.VersionePrincipale != 0)
        {
            string ver = Convert.ToString(Centrale.head.VersioneRevisioni);
            // Only revisions below 10 are padded: main 2 with revision 12 gives "2.12".
            if (Centrale.head.VersioneRevisioni < 10)
                ver = "0" + ver;
            return Centrale.head.VersionePrincipale.ToString() + "." + ver;
        }
        return "##.##";
    }
    public static string GetRfPortSlot1()
    {
        // Bit 0x0004 decides whether the slot shows anything, and 0x0008 then picks 8 over 4;
        // 0x0008 is ignored when 0x0004 is clear. So 0x000C gives "Rf 8", 0x0004 gives "Rf 4", and
        // 0x0008 alone gives "-".
        if ((Centrale.head.InstalledOptions & 0x0004) != 0)
        {
            if ((Centrale.head.InstalledOptions & 0x0008) != 0)
                return ("Rf 8");
            return "Rf 4";
        }
        return ("-");
    }
    public static string GetRfPortSlot2()
    {
        // Same rule as slot 1, one bit pair higher: 0x0010 gates and 0x0020 picks "Rf 8". So
        // 0x0030 gives "Rf 8", and 0x0020 alone gives "-".
        if ((Centrale.head.InstalledOptions & 0x0010) != 0)
        {
            if ((Centrale.head.InstalledOptions & 0x0020) != 0)
                return ("Rf 8");
            return "Rf 4";
        }
        return ("-");
    }
    public static string GetMulticonnectPresente()
    {
        // Bit 0x0002 gates the answer and 0x1000 picks "4G" over "2G": 0x1002 gives "4G", 0x0002
        // gives "2G", and 0x1000 alone gives "-".
        if ((Centrale.head.InstalledOptions & 0x0002) != 0)
        {
            if ((Centrale.head.InstalledOptions & 0x1000) != 0)
                return ("4G");
            return ("2G");
        }
        return ("-");
    }
    /// <summary>
    /// Solo reads no live system data, so the channels, terminals and sirens in use are counted
    /// on the programming: a slot is in use when its device type is not 0.
    /// </summary>
    public static int GetNumCanaliOccupati()
    {
        int res = 0;
        // The loop runs over MaxCanali slots, so PrgCanaleDispositivo must hold at least that many
        // entries. A slot with a nonzero type counts even when its name is blank.
        for (int i = 0; i < Centrale.MaxCanali; i++)
            if (Centrale.prog.PrgCanaleDispositivo[i] != 0)
                res++;
        return res;
    }
    public static int GetNumTerminaliWlink()
    {
        int res = 0;
        // Same nonzero-type rule as for channels, applied to the terminal type array up to
        // MaxTerminaliWlink.
        for (int i = 0; i < Centrale.MaxTerminaliWlink; i++)
            if (Centrale.prog.PrgWlinkTerminaliTipo[i] != 0)
                res++;
        return res;
    }
    public static int GetNumSireneWlink()
    {
        int res = 0;
        // A siren counts under the same rule that GetIndexWlinkSirenLibero inverts: type 0 is
        // free, anything else is in use.
        for (int i = 0; i < Centrale.MaxSireneWlink; i++)
            if (Centrale.prog.PrgWlinkSireneTipo[i] != 0)
                res++;
        return res;
    }
    /// <summary>
    /// The 12 UID bytes printed in decimal and joined by dots.
    /// </summary>
    public static string GetUidString()
    {
        string res = "";
        // Each byte prints without padding, and Substring drops the dot added before the first
        // byte, so bytes 10, 0, 255, … give "10.0.255…". UID must hold at least 12 bytes.
        for (int i = 0; i < 12; i++)
            res += "." + Convert.ToString(Centrale.head.UID[i]);
        return res.Substring(1);
    }
    #endregion

    #region GRUPPI E USCITE
    /// <summary>
    /// Bits 0 to 7 show groups 1 to 8; for 0x06 the result is "-23-----".
    /// </summary>
    public static string GetGruppiString(uint Gruppi)
    {
        string str = "";
        for (int i = 0; i < 8; i++)
            str += ((Gruppi & (1u << i)) != 0) ? (i + 1).ToString() : "-";
        return str;
    }
    public static string GetUsciteString(int Uscite)
    {
        // Bit 0 shows as I, bit 1 as E, and bits 2 to 7 as the digits 1 to 6, so 0x05 gives
        // "I-1-----". Bits above 7 are not shown.
        string nomi = "IE123456";
        string str = "";
        for (int i = 0; i < 8; i++)
            str += ((Uscite & (1 << i)) != 0) ? nomi[i].ToString() : "-";
        return str;
    }
    /// <summary>
    /// The Solo Lite image holds no output names: outputs are shown by their number. -1 gives "-".
    /// </summary>
    public static string GetOutputName(int outIndex)
    {
        if (outIndex < 0)
            return "-";
        return "Uscita " + (outIndex + 1);
    }
    #endregion

    #region CONTROLLO LIMITI
    /// <summary>
    /// Both bounds are inclusive; text that is not an integer fails.
    /// </summary>
    public static bool CheckValueLimits(string val, int min, int max)
    {
        int value;
        // int.TryParse with its default style accepts a sign and surrounding spaces, so " -3 "
        // parses. "3.0", an empty string and values outside the int range fail.
        if (int.TryParse(val, out value))
            return value >= min && value <= max;
        return false;
    }
    public static bool CheckStringLength(string val, int maxLen, int minLen = 1)
    {
        // minLen defaults to 1, so an empty string fails. A null val throws rather than returning
        // false.
        if (val.Length >= minLen && val.Length <= maxLen)
            return true;
        return false;
    }
    /// <summary>
    /// A string shorter than maxLen is padded with NULs to exactly maxLen. A longer one is cut to
    /// maxLen-1 characters, then padded back to maxLen with a single NUL.
    /// </summary>
    public static string AdjustStringLength(string val, int maxLen, bool addNullChar = true)
    {
        // With addNullChar false, a short string comes back unchanged and a long one is still cut
        // to maxLen-1. For example, "ABCDE" with maxLen 4 gives "ABC"; with padding it gives "ABC"
        // plus one NUL.
        if (val.Length > maxLen)
            val = val.Substring(0, maxLen - 1);
        if (addNullChar)
            for (int i = val.Length; i < maxLen; i++)
                val += "\0";
        return val;
    }
    #endregion

    #region NOMI E POSTI LIBERI
    /// <summary>
    /// Channel slot n occupies bytes 32*n to 32*n+31. NUL padding is returned as is.
    /// </summary>
    public static string GetChannelName(int chIndex)
    {
        return Encoding.ASCII.GetString(Centrale.prog.PrgCanaleNome, 32 * chIndex, 32);
    }
    /// <summary>
    /// Value must encode to at least 32 ASCII bytes (AdjustStringLength(…, 32) gives that).
    /// </summary>
    public static void SetChannelName(int ChIndex, string Value)
    {
        // Encoding.ASCII turns each non-ASCII character, such as an accented letter, into a single
        // "?" byte, so the byte count equals the string length. A Value shorter than 32 makes
        // Buffer[i] throw partway through, after the slot's first bytes have already been written.
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        for (int i = 0; i < 32; i++)
            Centrale.prog.PrgCanaleNome[32 * ChIndex + i] = Buffer[i];
    }
    public static void SetChannelNameC1(int ChIndex, string Value)
    {
        // C1 and C2 names sit in a two-dimensional array, one row of 16 bytes per channel, not in
        // a flat array. Value needs at least 16 ASCII bytes, which AdjustStringLength(…, 16)
        // gives.
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        for (int i = 0; i < 16; i++)
            Centrale.prog.PrgCanaleNomeC1[ChIndex, i] = Buffer[i];
    }
    public static void SetChannelNameC2(int ChIndex, string Value)
    {
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        for (int i = 0; i < 16; i++)
            Centrale.prog.PrgCanaleNomeC2[ChIndex, i] = Buffer[i];
    }
    /// <summary>
    /// A channel is free when its device id is 0. -1 when every channel is taken.
    /// </summary>
    public static int GetIndexCanaleLibero()
    {
        for (int i = 0; i < Centrale.MaxCanali; i++)
        {
            if (Centrale.prog.PrgCanaleDispositivo[i] == 0x00)
                return i;
        }
        return -1;
    }
    /// <summary>
    /// A wired line counts as free when it has no groups.
    /// </summary>
    public static int GetIndexLineaLibero()
    {
        for (int i = 0; i < Centrale.MaxLineeFilari; i++)
        {
            if (Centrale.prog.PrgLineaGruppi[i] == 0x00)
                return i;
        }
        return -1;
    }
    /// <summary>
    /// Trims and strips NUL padding. An index past the lines returns the index itself as text.
    /// </summary>
    public static string GetLineaName(int ioIndex)
    {
        if (ioIndex >= Centrale.MaxLineeFilari)
            return Convert.ToString(ioIndex);
        // Trim runs before the NULs are removed, and NUL is not whitespace, so spaces just before
        // the padding survive: "Porta  " followed by NULs comes back as "Porta  ". Leading spaces
        // are removed. A negative index passes the check above and makes GetString throw.
        return Encoding.ASCII.GetString(Centrale.prog.PrgLineaNome, 32 * ioIndex, 32).Trim().Replace("\0", "");
    }
    public static void SetLineName(int IoIndex, string Value)
    {
        // Same layout and length rule as SetChannelName: the 32 bytes at 32*IoIndex are taken from
        // the first 32 bytes of Value.
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        for (int i = 0; i < 32; i++)
            Centrale.prog.PrgLineaNome[32 * IoIndex + i] = Buffer[i];
    }
    public static string GetCodiceName(int codeIndex)
    {
        // Code names are 16-byte slots at 16*codeIndex. Unlike GetLineaName, the NUL padding is
        // returned as is.
        return Encoding.ASCII.GetString(Centrale.prog.PrgCodiceNome, 16 * codeIndex, 16);
    }
    public static void SetCodiceName(int codeIndex, string Value)
    {
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        // Value needs at least 16 ASCII bytes; any bytes past the sixteenth are ignored.
        for (int i = 0; i < 16; i++)
            Centrale.prog.PrgCodiceNome[16 * codeIndex + i] = Buffer[i];
    }
    public static string GetGroupName(int groupIndex)
    {
        // Group name slots are 32 bytes, like channel names, and keep their NUL padding.
        return Encoding.ASCII.GetString(Centrale.prog.PrgNomiGruppi, 32 * groupIndex, 32);
    }
    public static void SetGroupName(int GroupIndex, string Value)
    {
        byte[] Buffer = Encoding.ASCII.GetBytes(Value);
        // Value needs at least 32 ASCII bytes, which AdjustStringLength(…, 32) gives.
        for (int i = 0; i < 32; i++)
            Centrale.prog.PrgNomiGruppi[32 * GroupIndex + i] = Buffer[i];
    }
    public static int GetIndexWlinkSirenLibero()
    {
        // A siren slot is free when its type is 0, the same test GetNumSireneWlink uses to count
        // the taken ones. The result is -1 when all MaxSireneWlink slots are taken.
        for (int i = 0; i < Centrale.MaxSireneWlink; i++)
        {
            if (Centrale.prog.PrgWlinkSireneTipo[i] == 0)
                return i;
        }
        return -1;
    }
    #endregion

    #region CODICI UTENTE
    /// <summary>
    /// The digits fill the lowest nibbles and the others stay F: "123456" gives 0xFF123456. An
    /// empty string gives 0xFFFFFFFF, the free slot. Non-digits are ignored; past eight digits the
    /// oldest are pushed out.
    /// </summary>
    public static uint GetCodiceFromString(string code)
    {
        uint ret = 0xFFFFFFFF;
        foreach (char c in code)
        {
            if (c >= '0' && c <= '9')
            {
                // Starting from all F nibbles, each digit shifts the value one nibble to the left
                // and fills the low nibble, so "12" goes FFFFFFFF, FFFFFFF1, FFFFFF12. A ninth
                // digit shifts the first one out at the top.
                ret <<= 4;
                ret |= (uint)(c - '0');
            }
        }
        return ret;
    }
    /// <summary>
    /// The inverse of GetCodiceFromString: 0xFF123456 gives "123456", a free slot gives "-".
    /// </summary>
    public static string GetStringFromCodice(uint codice)
    {
        if (codice == 0xFFFFFFFF)
            return "-";
        // X8 prints eight upper-case hex digits, which TrimStart('F') relies on. Padding nibbles
        // are F and digit nibbles never are, so only padding is cut: 0xFFFFFF12 gives "12", and
        // 0xFFFFFFF0 gives "0".
        return codice.ToString("X8").TrimStart('F');
    }
    /// <summary>
    /// An exact 32-bit match over all the code slots, free ones included.
    /// </summary>
    public static bool CodicePresente(uint value)
    {
        for (int j = 0; j < Centrale.MaxUtenti; j++)
        {
            // The packed values are compared, so "0123" and "123" are different codes:
            // GetCodiceFromString keeps the leading zero as a nibble, giving 0xFFFF0123 against
            // 0xFFFFF123.
            if (Centrale.prog.PrgCodiceNumero[j] == value)
                return true;
        }
        return false;
    }
    #endregion

    #region TIMER
    /// <summary>
    /// The input counts minutes from Monday 00:00: 2000 gives "Martedì 09:20". A day index of 6
    /// or more prints as "Domenica".
    /// </summary>
    public static string ConvertiMinutiSettimanaliInStringaGiornoOra(uint minuti_settimanali)
    {
        string[] giorni = { "Lunedì ", "Martedì ", "Mercoledì ", "Giovedì ", "Venerdì ", "Sabato ", "Domenica " };
        // Math.Min keeps the index inside the seven day names. Minutes past the end of the week
        // still show a time of day: 10170 gives day 7, clamped to 6, and 10170 mod 1440 is 90, so
        // the result is "Domenica 01:30".
        uint giorno = Math.Min(minuti_settimanali / (60 * 24), 6);
        minuti_settimanali %= (60 * 24);
        // Hours and minutes are padded to two digits, and each day name already ends in a space,
        // so 65 minutes gives "Lunedì 01:05".
        return giorni[giorno] + (minuti_settimanali / 60).ToString().PadLeft(2, '0') + ":" + (minuti_settimanali % 60).ToString().PadLeft(2, '0');
    }
    #endregion

    #region NUMERI TELEFONICI
    /// <summary>
    /// The name slot occupies 16 bytes at 16*indexNumero; each byte is cast to a char.
    /// </summary>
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
        // The buffer starts as 16 zero bytes, and any byte StringToBytes does not write stays 0.
        // All 16 bytes are then copied into the slot.
        Utils.StringToBytes(ref buffer, 0, value);
        for (int i = 0; i < 16; i++)
            Centrale.prog.PrgCommNomiNumeriTelefonici[i + indexNumero * 16] = buffer[i];
    }
    public static string GetNumeroTelefonico(int indexNumero)
    {
        // Phone slots are 10 bytes at 10*indexNumero. The copy is decoded by
        // ConvertiNumeroTelefonicoInStringa.
        byte[] buffer = new byte[10];
        for (int i = 0; i < 10; i++)
            buffer[i] = Centrale.prog.PrgCommNumeriTelefonici[i + indexNumero * 10];
        return ConvertiNumeroTelefonicoInStringa(buffer);
    }
    /// <summary>
    /// The first of the 16 slots that reads back as "-", or -1 when all are in use.
    /// </summary>
    public static int GetNumeroTelefonicoLibero()
    {
        // The 16 is fixed here, not taken from Centrale. A slot counts as free only when it
        // decodes to "-", so a slot that decodes to an empty string is not free.
        for (int j = 0; j < 16; j++)
        {
            if (GetNumeroTelefonico(j) == "-")
                return j;
        }
        return -1;
    }
    /// <summary>
    /// A slot whose first two bytes are 0xFF is empty ("-"); 0xEE starts an IP number
    /// ("IP ddd.ddd.ddd.ddd"); otherwise digits are packed low nibble first and 0x0F ends them.
    /// </summary>
    public static string ConvertiNumeroTelefonicoInStringa(byte[] buffer)
    {
        string Numero = "";
        // Both of the first two bytes must be 0xFF for an empty slot. A single 0xFF at the start
        // goes down the digit path, stops at once and gives "".
        if (buffer[0] == 0xFF & buffer[1] == 0xFF)
        {
            Numero = "-";
        }
        else if (buffer[0] == 0xEE)
        {
            Numero = "IP ";
            for (int n = 0; n < 12; n++)
            {
                byte b = buffer[1 + n / 2];
                Numero += System.Convert.ToString((n % 2 == 0) ? (b & 0x0F) : (b >> 4));
                if (n == 2 || n == 5 || n == 8)
                    Numero += ".";
            }
        }
        else
        {
            // Reads up to 20 digits, low nibble before high nibble, and stops at the first 0x0F
            // nibble: 0x60 0x21 0xFF… gives "0612".
            for (int pos = 0; pos <= 9; pos++)
            {
                byte Byte = (byte)(buffer[pos] & 0x0F);
                if (Byte == 0x0F)
                    break;
                Numero += ((char)(Byte + 48)).ToString();
                Byte = (byte)(buffer[pos] >> 4);
                if (Byte == 0x0F)
                    break;
                Numero += ((char)(Byte + 48)).ToString();
            }
        }
        return Numero;
    }
    public static void SetNumeroTelefonico(int indexNumero, string Numero)
    {
        byte[] buffer = new byte[10];
        // The number is encoded into a fresh 10-byte buffer and then copied, so every byte of the
        // slot is overwritten and no digits of a longer previous number remain.
        ConvertiNumeroTelefonicoInBuffer(Numero, ref buffer);
        for (int i = 0; i < 10; i++)
            Centrale.prog.PrgCommNumeriTelefonici[i + indexNumero * 10] = buffer[i];
    }
    /// <summary>
    /// Packs a number into the 10-byte, 20-nibble slot that ConvertiNumeroTelefonicoInStringa
    /// reads. Every nibble starts as 0x0F, the terminator, and a non-digit leaves it there. An
    /// empty or one-character string is stored as ten 0xFF bytes ("-"). "IP ddd.ddd.ddd.ddd"
    /// (18 characters) is stored as 0xEE and 12 digits.
    /// </summary>
    public static void ConvertiNumeroTelefonicoInBuffer(string Numero, ref byte[] buffer)
    {
        byte[] Bytes = new byte[21];
        for (int pos = 0; pos <= 19; pos++)
            Bytes[pos] = 15;

        int LenN = Numero.Length;
        if (LenN <= 1)
        {
            for (int i = 0; i <= 9; i++)
                buffer[i] = 255;
            return;
        }
        // Characters past the twentieth are dropped, since 20 nibbles fill the 10 bytes.
        if (LenN > 20)
            LenN = 20;

        if (LenN == 18 && Numero[0] == 'I' && Numero[1] == 'P')
        {
            // The two 0xE nibbles make the first byte 0xEE, the marker the reader checks for.
            Bytes[0] = 0xE;
            Bytes[1] = 0xE;
            // Positions of the digits inside "IP ddd.ddd.ddd.ddd", skipping "IP " and the dots.
            int[] cifre = { 3, 4, 5, 7, 8, 9, 11, 12, 13, 15, 16, 17 };
            for (int n = 0; n < 12; n++)
                Bytes[2 + n] = (byte)(Numero[cifre[n]] - '0');
        }
        else
        {
            // Each character keeps its own position, so a non-digit leaves a 0x0F gap there and
            // reading stops at it: "06-12" reads back as "06".
            for (int pos = 0; pos <= LenN - 1; pos++)
            {
                char c = Numero[pos];
                if (c >= '0' && c <= '9')
                    Bytes[pos] = (byte)(c - '0');
            }
        }

        for (int pos = 0; pos <= 9; pos++)
            buffer[pos] = (byte)((Bytes[(pos * 2) + 1] << 4) | Bytes[pos * 2]);
    }
    /// <summary>
    /// The protocols FrmNumeroTelefonico stores: 0 Hinet, 1 TCP-UDP; any other value yields "-".
    /// </summary>
    public static string GetProtocolloChiamata(int value)
    {
        switch (value)
        {
            case 0:
                return "Hinet";
            case 1:
                return "TCP-UDP";
        }
        return "-";
    }
    public static string GetMotiviChiamata(int value)
    {
        string str = "";
        // Bits 0 to 5 show as the letters A to F and a clear bit as "-", so 0x21 gives "A----F".
        // Higher bits are not shown.
        for (int i = 0; i < 6; i++)
            str += ((value & (1 << i)) != 0) ? ((char)('A' + i)).ToString() : "-";
        return str;
    }
    #endregion

    #region MEMORIA EVENTI
    /// <summary>
    /// The text of each event code with the family it belongs to and what its detail (Event1)
    /// names: C a code, K a channel, L a line, G a group mask, N the raw number, P a peripheral
    /// counted from 1, V a voltage in tenths; ' ' nothing. {0} is where the detail goes.
    /// </summary>
    static readonly Dictionary<int, (string Testo, int Famiglia, char Dettaglio)> EventiSoloLite = new()
    {
            { 1, ("Variazione stato: {0}", EVT_SYSTEM_STATE, 'C') },
            { 2, ("Variazione stato da App: {0}", EVT_SYSTEM_STATE, 'C') },
            { 3, ("Variazione stato da comunicatore:{0}", EVT_SYSTEM_STATE, 'C') },
            { 4, ("Allarme canale:{0}", EVT_ALARM, 'K') },
            { 5, ("Allarme canale in prova:{0}", EVT_ALARM, 'K') },
            { 6, ("Allarme tamper canale:{0}", EVT_ALARM, 'K') },
            { 7, ("Allarme tamper canale in prova:{0}", EVT_ALARM, 'K') },
            { 8, ("Impulso AND canale:{0}", EVT_VARIOUS, 'K') },
            { 9, ("Allarme linea:{0}", EVT_ALARM, 'L') },
            { 10, ("Allarme linea in prova:{0}", EVT_ALARM, 'L') },
            { 11, ("Codice errato", EVT_VARIOUS, ' ') },
            { 12, ("Codice errato da App", EVT_VARIOUS, ' ') },
            { 13, ("Codice errato da comunicatore", EVT_VARIOUS, ' ') },
            { 14, ("Allarme codice", EVT_ALARM, ' ') },
            { 15, ("Allarme tamper periferiche", EVT_ALARM, ' ') },
            { 16, ("Assenza rete", EVT_TECHNICALS, ' ') },
            { 17, ("Ritorno rete", EVT_TECHNICALS, ' ') },
            { 18, ("Insufficienza batterie: {0} V", EVT_TECHNICALS, 'V') },
            { 19, ("Sufficienza batterie: {0} V", EVT_TECHNICALS, 'V') },
            { 20, ("Digitazione codice: {0}", EVT_USER, 'N') },
            { 21, ("Digitazione codice da App: {0}", EVT_USER, 'N') },
            { 22, ("Digitazione codice da comunicatore: {0}", EVT_USER, 'N') },
            { 23, ("Variazione stato da timer", EVT_SYSTEM_STATE, ' ') },
            { 24, ("Allarme tamper centrale", EVT_ALARM, ' ') },
            { 25, ("Variazione gruppi automatici", EVT_SYSTEM_STATE, ' ') },
            { 26, ("Autoriattivazione gruppi", EVT_SYSTEM_STATE, ' ') },
            { 27, ("Codice fuori orario:{0}", EVT_USER, 'C') },
            { 28, ("Codice fuori orario da App:{0}", EVT_USER, 'C') },
            { 29, ("Codice fuori orario da comunicatore:{0}", EVT_USER, 'C') },
            { 30, ("Allarme gruppo", EVT_ALARM, ' ') },
            { 31, ("Impostazione ora legale", EVT_TECHNICALS, ' ') },
            { 32, ("Digitazione codice programmazione:{0}", EVT_PROGRAMMING, 'C') },
            { 33, ("Reset programmazione", EVT_PROGRAMMING, ' ') },
            { 34, ("Variazione programmazione da comunicatore", EVT_PROGRAMMING, ' ') },
            { 35, ("Inizio telecollegamento comunicatore", EVT_VARIOUS, ' ') },
            { 36, ("Fine telecollegamento comunicatore", EVT_VARIOUS, ' ') },
            { 37, ("Variazione programmazione da PC", EVT_PROGRAMMING, ' ') },
            { 38, ("Digitazione codice esclusioni:{0}", EVT_USER, 'C') },
            { 39, ("Digitazione codice esclusioni da App:{0}", EVT_USER, 'C') },
            { 40, ("Digitazione codice esclusioni da comunicatore:{0}", EVT_USER, 'C') },
            { 41, ("Chiamata eventi fallita", EVT_TECHNICALS, ' ') },
            { 42, ("Tacitazione allarme:{0}", EVT_VARIOUS, 'C') },
            { 43, ("Tacitazione allarme da App:{0}", EVT_VARIOUS, 'C') },
            { 44, ("Tacitazione allarme da comunicatore:{0}", EVT_VARIOUS, 'C') },
            { 45, ("Sopravvivenza comunicatore", EVT_TECHNICALS, ' ') },
            { 46, ("Chiamata rapina", EVT_ALARM, ' ') },
            { 47, ("Avviso prepagata comunicatore", EVT_VARIOUS, ' ') },
            { 48, ("Assenza segnale comunicatore", EVT_VARIOUS, ' ') },
            { 49, ("Guasto comunicatore: {0}", EVT_TECHNICALS, 'N') },
            { 50, ("Batteria bassa canale: {0}", EVT_DETECTOR, 'K') },
            { 51, ("Mancata supervisione canale: {0}", EVT_TECHNICALS, 'K') },
            { 52, ("Codice falso radio", EVT_VARIOUS, ' ') },
            { 53, ("Mascheramento radio: {0}", EVT_VARIOUS, 'N') },
            { 54, ("Evento panico radio: {0}", EVT_VARIOUS, 'N') },
            { 55, ("Inizializzazione", EVT_DEBUG, ' ') },
            { 56, ("Evento debug - codice Event1 [ {0} ]", EVT_DEBUG, 'N') },
            { 57, ("Attivazione rapida", EVT_SYSTEM_STATE, ' ') },
            { 58, ("Nuovo stato sistema: {0}", EVT_SYSTEM_STATE, 'G') },
            { 59, ("Cancellazione memoria", EVT_DEBUG, ' ') },
            { 60, ("Scadenza sim prepagata", EVT_VARIOUS, ' ') },
            { 61, ("Assenza operatore", EVT_VARIOUS, ' ') },
            { 62, ("Impostazione ora solare", EVT_TECHNICALS, ' ') },
            { 63, ("Timeout supervisione telesound", EVT_VARIOUS, ' ') },
            { 64, ("Batteria bassa telesound", EVT_VARIOUS, ' ') },
            { 65, ("Reset", EVT_DEBUG, ' ') },
            { 67, ("Evento debug - codice Event1 [ {0} ]", EVT_DEBUG, 'N') },
            { 68, ("Allarme tamper linea:{0}", EVT_ALARM, 'L') },
            { 69, ("Allarme tamper linea in prova:{0}", EVT_ALARM, 'L') },
            { 70, ("Allarme cortocircuito linea:{0}", EVT_ALARM, 'L') },
            { 71, ("Allarme cortocircuito linea in prova:{0}", EVT_ALARM, 'L') },
            { 72, ("Impulso AND linea:{0}", EVT_ALARM, 'L') },
            { 73, ("Allarme tamper terminale {0}", EVT_ALARM, 'P') },
            { 74, ("Codice errato terminale {0}", EVT_VARIOUS, 'P') },
            { 75, ("Codice errato proxy terminale {0}", EVT_VARIOUS, 'P') },
            { 76, ("Guasto batteria sirena {0}", EVT_TECHNICALS, 'P') },
            { 77, ("Guasto comunicazione sirena  {0}", EVT_TECHNICALS, 'P') },
            { 78, ("Guasto altoparlante sirena  {0}", EVT_TECHNICALS, 'P') },
            { 79, ("Allarme tamper sirena {0}", EVT_ALARM, 'P') },
            { 80, ("Inizio test batteria sirena {0}", EVT_VARIOUS, 'P') },
            { 81, ("Fine test batteria sirena {0}", EVT_VARIOUS, 'P') },
            { 82, ("Allarme prossimità sirena {0}", EVT_ALARM, 'P') },
            { 83, ("Codice errato da App", EVT_VARIOUS, ' ') },
            { 84, ("Codice non abilitato da App", EVT_USER, ' ') },
            { 85, ("Connessione GPRS: {0}", EVT_VARIOUS, 'N') },
            { 86, ("Programmazione da App", EVT_PROGRAMMING, ' ') },
            { 87, ("Allarme C1 canale:{0}", EVT_ALARM, 'K') },
            { 88, ("Allarme C2 canale:{0}", EVT_ALARM, 'K') },
            { 89, ("Allarme vibrazione canale:{0}", EVT_ALARM, 'K') },
            { 90, ("Allarme rimozione canale :{0}", EVT_ALARM, 'K') },
            { 91, ("Allarme C1 canale in prova:{0}", EVT_ALARM, 'K') },
            { 92, ("Allarme C2 canale in prova:{0}", EVT_ALARM, 'K') },
            { 93, ("Allarme vibrazione canale in prova:{0}", EVT_ALARM, 'K') },
            { 94, ("Allarme rimozione canale in prova:{0}", EVT_ALARM, 'K') },
            { 95, ("Allarme tamper WlinkExtender: {0}", EVT_ALARM, 'N') },
            { 96, ("Allarme supervizione WlinkExtender: {0}", EVT_ALARM, 'N') },
            { 97, ("Batteria bassa WlinkExtender: {0}", EVT_VARIOUS, 'N') },
            { 98, ("Allarme tamper sirena Wlink: {0}", EVT_ALARM, 'P') },
            { 99, ("Allarme supervisione sirena wlink: {0}", EVT_ALARM, 'P') },
            { 100, ("Batteria bassa sirena Wlink: {0}", EVT_VARIOUS, 'P') },
            { 101, ("Supervisione canale:{0}", EVT_DETECTOR, 'K') },
            { 102, ("Supervisione sirena Wlink: {0}", EVT_TECHNICALS, 'P') },
            { 103, ("Mascheramento rilevatore:{0}", EVT_ALARM, 'K') },
            { 104, ("Mascheramento rilevatore in prova:{0}", EVT_ALARM, 'K') },
            { 105, ("Mascheramento linea DAC:{0}", EVT_ALARM, 'L') },
            { 106, ("Mascheramento linea DAC in prova:{0}", EVT_ALARM, 'L') },
            { 107, ("Vibrazione linea DAC:{0}", EVT_ALARM, 'L') },
            { 108, ("Vibrazione linea DAC in prova:{0}", EVT_ALARM, 'L') },
            { 109, ("Rimozione linea DAC:{0}", EVT_ALARM, 'L') },
            { 110, ("Rimozione linea DAC in prova:{0}", EVT_ALARM, 'L') },
            { 111, ("Apertura linea DAC:{0}", EVT_ALARM, 'L') },
            { 112, ("Apertura linea DAC in prova:{0}", EVT_ALARM, 'L') },
            { 113, ("Allarme microonda linea:{0}", EVT_ALARM, 'L') },
            { 114, ("Allarme microonda linea in prova:{0}", EVT_ALARM, 'L') },
            { 115, ("Variazione stato da ingresso:{0}", EVT_SYSTEM_STATE, 'G') },
            { 116, ("Avvio comunicatore:  chiamate{0}", EVT_TECHNICALS, 'N') },
            { 117, ("Autoesclusione accensione:  ingressi {0}", EVT_VARIOUS, 'N') },
            { 118, ("Autoesclusione accesione automatica:  ingressi {0}", EVT_VARIOUS, 'N') },
            { 119, ("Variazione stato da App: {0}", EVT_SYSTEM_STATE, 'C') },
            { 120, ("Codice fuori orario da App: {0}", EVT_VARIOUS, 'C') },
            { 121, ("Tacitazione allarme da App: {0}", EVT_VARIOUS, 'C') },
            { 122, ("Codice errato da App", EVT_VARIOUS, ' ') },
            { 123, ("Impulso allarme linea:{0}", EVT_ALARM, 'L') },
            { 124, ("Impulso vibrazione canale:{0}", EVT_ALARM, 'K') },
            { 125, ("Aggiornamento firmware centrale", EVT_TECHNICALS, ' ') },
            { 126, ("Aggiornamento firmware periferiche", EVT_TECHNICALS, ' ') },
            { 127, ("Jamming comunicatore", EVT_VARIOUS, ' ') },
            { 128, ("Fine jamming comunicatore", EVT_VARIOUS, ' ') },
            { 129, ("Allarme microonda canale: {0}", EVT_ALARM, 'K') },
            { 130, ("Allarme microonda canale: {0}", EVT_ALARM, 'K') },
            { 131, ("Guasto comunicazione Iplus: {0}", EVT_TECHNICALS, 'P') },
            { 132, ("Allarme stazionamento canale: {0}", EVT_ALARM, 'K') },
            { 133, ("Allarme stazionamento canale in prova: {0}", EVT_ALARM, 'K') },
            { 134, ("Gruppo ON:", EVT_SYSTEM_STATE, ' ') },
            { 135, ("Gruppo OFF:", EVT_SYSTEM_STATE, ' ') },
            { 136, ("Esclusione linea:{0}", EVT_DETECTOR, 'L') },
            { 137, ("Attivazione linea:{0}", EVT_DETECTOR, 'L') },
            { 138, ("Esclusione canale:{0}", EVT_DETECTOR, 'K') },
            { 139, ("Attivazione canale:{0}", EVT_DETECTOR, 'K') },
            { 140, ("Ripristino canale:{0}", EVT_DETECTOR, 'K') },
            { 141, ("Ripristino linea:{0}", EVT_DETECTOR, 'L') },
            { 142, ("Assenza rete Wlink extender:{0}", EVT_TECHNICALS, 'N') },
            { 143, ("Ripristino batteria Wlink extender:{0}", EVT_TECHNICALS, 'N') },
            { 144, ("Ripristino rete Wlink extender:{0}", EVT_TECHNICALS, 'N') },
            { 145, ("Temperatura massima rilevatore:{0}", EVT_DETECTOR, 'K') },
            { 146, ("Temperatura massima rilevatore in prova:{0}", EVT_DETECTOR, 'K') },
            { 147, ("Fine mascheramento radio", EVT_TECHNICALS, ' ') },
            { 148, ("Snapshot acquisito: {0}", EVT_DETECTOR, 'K') },
            { 149, ("Programmazione sistema: {0}", EVT_PROGRAMMING, 'C') },
            { 150, ("Attivazione controllo linea: {0}", EVT_DETECTOR, 'G') },
            { 151, ("Ripristino controllo linea: {0}", EVT_DETECTOR, 'G') },
            { 153, ("Riarmo canale:{0}", EVT_ALARM, 'K') },
            { 154, ("Riarmo canale: {0}, Contatto C1 ", EVT_ALARM, 'K') },
            { 155, ("Riarmo canale: {0}, Contatto C1 ", EVT_ALARM, 'K') },
    };

    /// <summary>
    /// Decodes one event record of the Solo Lite memory. Event1 is the detail of EventCode (see
    /// EventiSoloLite); names are looked up only when Event1 is inside the table it indexes,
    /// otherwise they show "-". Unknown codes keep family 0.
    /// </summary>
    public static EventParseStruct setSoloLiteEventStringWithEventCode(int EventCode, int Event1 = -1)
    {
        string eventString;
        int eventFamily = 0;
        try
        {
            (string Testo, int Famiglia, char Dettaglio) ev;
            // Code 66 is not in the table. Its detail picks one of six reset causes, 1 to 6, and
            // any other value, including the default -1, gives the generic first text.
            if (EventCode == 66)
            {
                string[] reset = { "Reset sistema", "Power up sistema", "Watchdog reset", "Software reset",
                    "Independent whatchdog reset", "Window whatchdog reset", "Low power reset" };
                eventString = reset[(Event1 >= 1 && Event1 <= 6) ? Event1 : 0];
                eventFamily = EVT_DEBUG;
            }
            else if (EventCode == 152)
            {
                // Code 152 is also outside the table. A detail of 0 gives "Fine", and any other
                // value, including -1, gives "Inizio".
                eventString = (Event1 == 0 ? "Fine " : "Inizio ") + "condizionamento batteria";
                eventFamily = EVT_TECHNICALS;
            }
            else if (EventiSoloLite.TryGetValue(EventCode, out ev))
            {
                // The "-" remains when a lookup is out of range and for ' ' entries. Their texts
                // carry no {0}, so string.Format drops it.
                string dettaglio = "-";
                switch (ev.Dettaglio)
                {
                    case 'C':
                        // The bounds checks keep the name getters from reading outside their byte
                        // arrays. The default Event1 of -1 fails each check, so the detail shows
                        // "-".
                        if (Event1 >= 0 && Event1 < Centrale.MaxUtenti)
                            dettaglio = GetCodiceName(Event1);
                        break;
                    case 'K':
                        if (Event1 >= 0 && Event1 < Centrale.MaxCanali)
                            dettaglio = GetChannelName(Event1);
                        break;
                    case 'L':
                        if (Event1 >= 0 && Event1 < Centrale.MaxLineeFilari)
                            dettaglio = GetLineaName(Event1);
                        break;
                    case 'G':
                        // Only values that fit in eight bits are shown as a group mask: 0x81 gives
                        // "1------8". Anything else, including -1, gives eight dashes.
                        dettaglio = (Event1 >= 0 && Event1 <= 0xff) ? GetGruppiString((uint)Event1) : "--------";
                        break;
                    case 'N':
                        // The number is printed raw, so an event decoded without a detail shows
                        // "-1".
                        dettaglio = Event1.ToString();
                        break;
                    case 'P':
                        // Peripherals are counted from 0 in the record and shown from 1, so a
                        // detail of 3 prints "4".
                        dettaglio = (Event1 + 1).ToString();
                        break;
                    case 'V':
                        // Tenths of a volt are shown with two decimals in the current culture, so
                        // 125 gives "12.50" or "12,50". The ".00" format drops a zero integer
                        // part, so 5 gives ".50".
                        dettaglio = ((double)(Event1 / 10.0)).ToString(".00");
                        break;
                }
                eventString = string.Format(ev.Testo, dettaglio);
                eventFamily = ev.Famiglia;
            }
            else
            {
                // An unknown code keeps family 0, which none of the EVT_ values use, and its text
                // shows the raw code and detail.
                eventString = "Evento non decodificato da questa versione: " + EventCode.ToString() + " [dettaglio " + Event1.ToString() + "]";
            }
        }
        catch (Exception ex)
        {
            // An exception, for instance from a name getter, is logged with the event code as its
            // index. The record then shows as a decoding error in the EVT_VARIOUS family.
            SaveLogsFile("ClsApplication", "setSoloLiteEventStringWithEventCode", Convert.ToString(EventCode), ex.Message);
            eventString = "Errore decodifica evento: " + "Codice " + EventCode.ToString();
            eventFamily = EVT_VARIOUS;
        }
        return new EventParseStruct()
        {
            eventString = eventString,
            EvtFamiliy = eventFamily
        };
    }
    #endregion
}
