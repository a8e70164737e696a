using System;
using System.Collections.Generic;
using iMX.Structs;
using UsbPod;

namespace iMX
{
    /// <summary>
    /// The panel protocol engine: holds the panel's programming (prog), its identity and file
    /// header (head) and the live data (temp); talks to the panel over TCP, directly or through the
    /// cloud relay, with one worker that runs the queued commands (Core.Protocollo.cs).
    /// </summary>
    public partial class Core
    {
        /// <summary>Kind of transfer reported by ProgressEvent.</summary>
        public enum EnumDownloadType
        {
            DOWNLOAD_CENTRALE,
            UPLOAD_CENTRALE,
            UPLOAD_SENSORI,
            UPLOAD_TERMINALI,
            UPLOAD_SIRENE
        }

        public Programmazione prog = new Programmazione();
        public Header head = new Header();
        public TempData temp = new TempData();
        /// <summary>Pending CryptoTwin synchronisation words, one per user code.</summary>
        public CryptoSynchro[] cryptoSynchro = new CryptoSynchro[Programmazione.NUM_CODICI];
        /// <summary>The command being run; its AuxObject comes back with the reply's event.</summary>
        public Command currentCommand;
        /// <summary>Sent with the next arm-state command (0x0B); non-zero confirms it after a warning.</summary>
        public int blockingData;

        ClsUsbPod _usbPod;

        /// <summary>The USB radio dongle, created on first use.</summary>
        public ClsUsbPod usbPod
        {
            get
            {
                if (_usbPod == null)
                    _usbPod = new ClsUsbPod();
                return _usbPod;
            }
        }

        public event EventHandler ErrorEvent;
        public event EventHandler ProgressEvent;
        public event EventHandler SystemDataRequestEvent;
        public event EventHandler SystemCheckRequestEvent;
        public event EventHandler ClockRequestEvent;
        public event EventHandler ClockCommandEvent;
        public event EventHandler SystemStateCommandEvent;
        public event EventHandler SystemStateWarningEvent;
        public event EventHandler OutputStateCommandEvent;
        public event EventHandler FullTestRequestEvent;
        public event EventHandler FullTestCommandEvent;
        public event EventHandler ServiceEvent;
        public event EventHandler BatteryDateEvent;
        public event EventHandler PeripheralSearchEvent;
        public event EventHandler ProgrammingRequestEvent;
        public event EventHandler ProgrammingCommandEvent;
        public event EventHandler CryptoSynchroWriteEvent;
        public event EventHandler MemoRequestEvent;
        public event EventHandler EventBlock;
        public event EventHandler SimStateRequestEvent;
        public event EventHandler SimNewStateRequestEvent;
        public event EventHandler SimTimeoutCommandEvent;
        public event EventHandler CommunicatorCallCommandEvent;
        public event EventHandler WlinkProgrammingCommandEvent;
        public event EventHandler WlinkTestCommandEvent;
        public event EventHandler WlinkSirenTestCommandEvent;
        public event EventHandler RsDetectorTypeRequestEvent;
        public event EventHandler RsDetectorProgrammingRequestEvent;
        public event EventHandler RsDetectorProgrammingCommandEvent;
        public event EventHandler RsDetectorTestCommandEvent;
        public event EventHandler RsDetectorAllTypeRequestEvent;
        public event EventHandler RsSirenTypeRequestEvent;
        public event EventHandler RsSirenTestCommandEvent;
        public event EventHandler FirmwareDownloadCommandEvent;
        public event EventHandler FirmwareDownloadProgress;
        public event EventHandler FileDownloadCommandEvent;
        public event EventHandler PeriphUpgCmdEvent;
        public event EventHandler SnapshotCommandEvent;

        #region Capacità del modello

        bool IsGate
        {
            get { return Utils.DeviceIsGate(head.IdDispositivo); }
        }

        bool IsLite
        {
            get
            {
                Utils.enumPeriferiche m = (Utils.enumPeriferiche)head.IdDispositivo;
                return m == Utils.enumPeriferiche.IMX_LITE || m == Utils.enumPeriferiche.IMX_LITE_PLUS || m == Utils.enumPeriferiche.IMX_LITE_PLUS_DISPLAY;
            }
        }

        public virtual bool HaMulticonnect { get { return (head.InstalledOptions & 0x0002) != 0; } }
        public virtual bool HaRFPortSlot1 { get { return (head.InstalledOptions & 0x0004) != 0; } }
        public virtual bool HaRFPortSlot2 { get { return (head.InstalledOptions & 0x0010) != 0; } }
        public virtual bool HaTelcom { get { return (head.InstalledOptions & 0x0080) != 0; } }
        /// <summary>The display models have the internal speaker.</summary>
        public virtual bool HaAltoparlanteInterno { get { return (Utils.enumPeriferiche)head.IdDispositivo == Utils.enumPeriferiche.IMX_LITE_PLUS_DISPLAY || !IsLite && !IsGate; } }

        public virtual int MaxCanali { get { return Programmazione.NUM_CANALI; } }
        public virtual int MaxUtenti { get { return Programmazione.NUM_CODICI; } }
        /// <summary>Gate and Lite panels have 4 wired lines, the others 16.</summary>
        public virtual int MaxLineeFilari { get { return IsGate || IsLite ? 4 : Programmazione.NUM_LINEE; } }
        public virtual int MaxUscite { get { return IsGate ? 3 : IsLite ? 4 : Programmazione.NUM_USCITE; } }
        public virtual int MaxSireneWlink { get { return Programmazione.NUM_WLINK; } }
        public virtual int MaxTerminaliWlink { get { return Programmazione.NUM_WLINK; } }
        public virtual int MaxExtenderWlink { get { return prog.PrgWlinkRepeaterPaths.GetLength(1); } }
        /// <summary>The RS-485 bus (terminals, sirens, I-plus) is on the full iMX models only.</summary>
        public virtual int MaxIplus { get { return IsGate || IsLite ? 0 : Programmazione.NUM_IPLUS; } }
        public virtual int MaxSireneRS { get { return IsGate || IsLite ? 0 : Programmazione.NUM_SIRENE_RS; } }
        public virtual int MaxTerminaliRS { get { return IsGate || IsLite ? 0 : Programmazione.NUM_TERMINALI_RS; } }

        #endregion

        #region File di programmazione

        /// <summary>
        /// Reads a programming file: the 106-byte header (Header), then the programming areas
        /// (AreeProgrammazione: the 16,384-byte image, then the Wlink radio data). Areas the file
        /// does not reach keep what they held.
        /// </summary>
        public void ReadProgrammingFromFile(byte[] file)
        {
            byte[][] aree = AreeProgrammazione();
            if (file.Length < Header.DIMENSIONE + aree[0].Length)
                throw new ArgumentException("programming file shorter than header and image");
            head.Read(file);
            int offset = Header.DIMENSIONE;
            foreach (byte[] area in aree)
            {
                if (offset + area.Length <= file.Length)
                    Array.Copy(file, offset, area, 0, area.Length);
                offset += area.Length;
            }
            ImpostaAreeProgrammazione(aree);
        }

        /// <summary>The inverse of ReadProgrammingFromFile.</summary>
        public byte[] WriteProgrammingToFile()
        {
            List<byte> file = new List<byte>(head.GetData());
            foreach (byte[] area in AreeProgrammazione())
                file.AddRange(area);
            return file.ToArray();
        }

        /// <summary>
        /// Takes the panel identity from the control-panel header the USB pod returns (the layout
        /// of Header); the connection type becomes radio Wlink (1) or wired (0).
        /// </summary>
        public void ParseFileHeaderUsbPod(ref byte[] header, bool radio)
        {
            head.ReadOkResponse(header);
            head.ConnectionType = (byte)(radio ? 1 : 0);
        }

        #endregion
    }
}
