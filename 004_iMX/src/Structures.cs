using System;
using System.Diagnostics.Metrics;
using System.Runtime.Intrinsics.X86;

namespace iMX
{
    /// <summary>
    /// Selects the byte order used when multi-byte fields are assembled from the raw bytes received
    /// from the control unit.
    /// </summary>
    public enum TypeEndian
    {
        LITTLE_ENDIAN,
        BIG_ENDIAN
    }
    /// <summary>
    /// Outcome of reading a value; only READ_OK means the target field holds valid data, the other
    /// members name the kind of failure caught.
    /// </summary>
    public enum ReturnRead
    {
        READ_OK,
        ERROR_PARSE,
        OVERFLOW_EXCEPTION,
        CAST_EXCEPTION,
        GENERIC_EXCEPTION
    }
    /// <summary>
    /// Snapshot of the control unit configuration and identity; array fields stay null until filled
    /// and their lengths are set by whoever populates them.
    /// </summary>
    public struct SystemData
    {
        public byte vettore_comunicazione;
        public byte imx_id;
        public byte versione_principale;
        public byte versione_revisione;
        public UInt16 installedOptions;
        public byte installedTerminals;
        public UInt32 terminalTypes;
        public byte installedSirens;
        /// <summary>
        /// Raw reading as received, not converted to volts.
        /// </summary>
        public UInt16 powerSupplyVoltage;
        public UInt16 batteryVoltage;
        public byte systemState;
        public UInt32 terminalStarlight;
        /// <summary>
        /// Name and per-channel tables are kept as raw bytes, so text decoding is left to the
        /// consumer.
        /// </summary>
        public byte[] prgNomeSistema;
        public UInt16[] prgCanaleIndirizzo;
        public byte[] prgCanaleDispositivo;
        public byte installedIplus;
        public UInt32 LastProgrammingToken;
        public byte user;
        public UInt32 PrgCodiceLivelloAccesso;
        public byte[] SirenID;
        public byte[] UID;
        public byte[] prgWlinkSireneTipo;
        public byte[] prgWlinkTerminaliTipo;
    }
    /// <summary>
    /// Live status and check readings; several byte arrays are bit or per-channel maps whose sizes
    /// are set by the reader, not by this struct.
    /// </summary>
    public struct SystemCheck
    {
        public UInt16 PowerSupplyVoltage;
        public UInt16 BatteryVoltage;
        //Stato apertura linee 
        public UInt16 AperturaLinee;
        // Stato attivazione canali - presenza ingresso aperto su canale 
        public byte[] AperturaCanali;
        //Status attivazione canali C1-C2
        public byte[] AperturaCanaliC1;
        /// <summary>
        /// Kept apart from AperturaCanaliC1 so the C1 and C2 states can be read independently.
        /// </summary>
        public byte[] AperturaCanaliC2;
        // stato comunicazione radio terminali RF
        public byte[] RadioControl;
        /// <summary>
        /// Stored as raw bytes with no conversion applied.
        /// </summary>
        public byte[] PrgLineaStato;
        //Stato canale in programmazione
        public byte[] PrgCanaleStato;
        //Stato richiesta uscite 
        public byte OutStateRequest1;
        /// <summary>
        /// Each request byte is a separate field rather than an array, so adding an output means
        /// adding a field.
        /// </summary>
        public byte OutStateRequest2;
        public byte OutStateRequest3;
        public byte OutStateRequest4;
        public byte OutStateRequest5;
        public byte OutStateRequest6;
        // Stato anomalie registrate
        public byte[] RecordedAnomalyState;
        // valori tensioni (dati grezzi)
        public UInt16[] InputVoltage;
        // stato comunicazione radio Fastswitch
        public byte[] FastswitchControl;
        // tipo apparato G o S
        public byte devicetype;
        // ultima potenza di segnale ricevuta
        public byte RssiRx;
        /// <summary>
        /// Paired with RssiRx; the Crypto and per-channel variants below follow the same pairing.
        /// </summary>
        public byte RssiTx;
        // tensione batteria sotto carica 
        public UInt16 BatteryConnectVoltage;
        // stato del tamper 
        public byte TamperState;
        // ultima potenza di segnale ricevuta su singolo canale 
        public byte[] RssiRxChannel;
        public byte[] RssiTxChannel;

        public byte[] IpAdr;
        public byte LastRemoteReceived;
        public byte RssiRxCrypto;
        public byte RssiTxCrypto;

        public byte[] AperturaCanaliInerziali; // indica che almeno uno dei sensori del canale ha lo stato alterato (LOW o HIGH)
        public byte[] RadioInertialControl; // indica che l'ultimo pacchetto che il concentratore ha ricevuto dal sensore è un pacchetto inerziale

        // Parametri da popolare per l'allarme specifico
        public byte[] BatterieScaricheCanali;
        public byte[] SupervisioniFallite;
        public byte[] AllarmeTamperCanali;
        public byte[] AllarmeMaskCanali;
        public byte[] AllarmeVibroCanali;
        public byte[] AllarmeRimozioneCanali;
        //Stato di connessione app - cloud
        public byte AppCloudConnected;
        public byte LastCloudConnection;
        public byte GprsConnectionState;
        public byte LastGprsCloudConnection;
        public byte GprsCloudError;

        // Parametri da popolare per la gestione della mappa digitale
        public byte[] UltimoStatoCanali;
        public byte[] StatoTamperCanali;
        public byte[] StazionamentoCanali;
        public byte LastStationaryChannelIndex;
        public byte LastStationaryChannelMeasure;
        public byte LastStationaryChannelSignal;
        public byte[] LinkRxChannel;
        public byte[] LinkTxChannel;
        public byte[] AllarmeTemperaturaCanali;
    }
    /// <summary>
    /// Mobile-network state of the SIM; LastCreditString and MobileNetworkCode stay raw bytes.
    /// </summary>
    public struct SimState
    {
        public byte GsmOperator;
        public byte GsmSignal;
        public byte PrgCommCountdownPrepagata;
        public UInt16 CountdownSimPrepagata;
        public byte TimeoutSimPrepagata;
        public byte[] LastCreditString;
        public byte GprsConnectionState;
        public byte GprsCloudError;
        public byte GsmAccessTechnology;
        public byte[] MobileNetworkCode;
    }
    /// <summary>
    /// Progress is an Int32 and the only field here that is not raw bytes or a byte array.
    /// </summary>
    public struct FirmwareUpgradeInfo
    {
        public byte[] fileBuffer;
        public byte[] fileName;
        public byte[] upgradeResult;
        public Int32 Progress;
        /// <summary>Ticks taken by the last packet sent.</summary>
        public long TimePerPacket;
        public int PacketCounter;
        public int PacketNumber;
    }
    /// <summary>
    /// Reply to a snapshot command: Key is the snapshot command type, Value what came with it
    /// (byte[] data, a List&lt;string&gt; of names or a string).
    /// </summary>
    public struct SnapshotDataInfo
    {
        public System.Collections.Generic.KeyValuePair<byte, object> result;
    }
    /// <summary>
    /// A CryptoTwin synchronisation word waiting to be sent to the panel (command 0x35), one per
    /// user code.
    /// </summary>
    public struct CryptoSynchro
    {
        public bool newSynchro;
        public UInt32 SynchroWord;
    }
    public struct UpgResult
    {
        public byte lastResult;
    }
    /// <summary>
    /// Identity data returned with a positive reply; it overlaps SystemData but also carries MAC
    /// and a group pairing code.
    /// </summary>
    public struct OkResponse
    {
        public byte imx_id;
        public byte versione_principale;
        public byte versione_revisione;
        public UInt16 installedOptions;
        public byte installedTerminals;
        public UInt32 terminalTypes;
        public byte installedSirens;
        public UInt32 terminalStarlight;
        public byte[] MAC;
        public byte[] UID;
        public byte installedIplus;
        public byte[] sirenID;
        public byte prgCodiceAbbinamentoGruppi;
    }
    public struct Names
    {
        public byte[] nomiCanali;
        public byte[] nomiLinee;
        public byte[] nomiCodici;
        public byte[] nomiGruppi;
        public byte[] nomiNumeriTelefonici;
        public byte[] nomiC1C2;
        public byte[] nomiUscite;
    }
    /// <summary>
    /// One log entry with date and time split into single bytes; anno holds one byte, so any
    /// century must be added by the reader.
    /// </summary>
    public struct Event
    {
        public byte giorno;
        public byte mese;
        public byte anno;
        public byte ore;
        public byte minuti;
        public byte secondi;
        public byte evento;
        public byte evento1;
    }
}
