/*
 * Holds the last data decoded from the device's replies and turns raw reply buffers into its
 * fields. Each Read method copies bytes from fixed offsets, overwriting only the fields it
 * reaches, and reports the outcome as a ReturnRead code instead of throwing: a buffer shorter than
 * the layout ends as GENERIC_EXCEPTION with earlier fields already written. Several layouts grow
 * with firmware version, so optional blocks are read only when the version passed in or decoded
 * just before is new enough. Events starts as a 4096-slot store filled packet by packet by
 * ReadBuffEvents, while ReadBlockEvents replaces it with an array sized to one packet;
 * WriteClockCommand goes the other way and builds an outgoing clock payload.
 */
using System;
using System.Text;

namespace iMX
{
    //Classe per i dati temporanei della centrale
    public class TempData
    {
        public uint IndiceProssimoEvento;

        /// <summary>
        /// Buffer degli eventi
        /// </summary>
        public Event[] Events;

        /// <summary>
        /// Struct per la memorizzazione dei dati della Cloud
        /// </summary>
        public OkResponse OkResponse;

        /// <summary>
        /// Struct per la memorizzazione dei dati di IdSystem
        /// </summary>
        public SystemData SystemData;

        /// <summary>
        /// Struct per la memorizzazione dei nomi
        /// </summary>
        public Names Names;

        /// <summary>
        /// Struct per la memorizzazione dei dati di ClockRequest
        /// </summary>
        public ClockRequest ClockRequest;

        /// <summary>
        /// Byte di stato del sistema
        /// </summary>
        public byte SystemState;

        /// <summary>
        /// Stringa di Warning
        /// </summary>
        public string Warning = "";

        /// <summary>
        /// Struct per la memorizzazione dei dati per SystemCheckCommand
        /// </summary>
        public SystemCheck SystemCheck;

        /// <summary>
        /// Struct per la memorizzazione dei dati dello stato delle uscite C-Ount
        /// </summary>
        public byte[] OutputState = new byte[6];

        /// <summary>
        /// Struct per la memorizzazione dei dati di SimState 
        /// </summary>
        public SimState SimState;
        public byte PrgCommCountdownPrepagata;

        /// <summary>Full test state (0xA5 = test running), counter to the next service, battery date.</summary>
        public byte FullTestState;
        public UInt16 ServiceCounter;
        public byte BatteryDateMonth;
        public byte BatteryDateYear;

        public SnapshotDataInfo SnapshotData;

        /// <summary>
        /// Struct per la memorizzazione dei dati per dei Fw di upgrade
        /// </summary>
        public FirmwareUpgradeInfo FwData = new FirmwareUpgradeInfo();

        /// <summary>
        /// All 4096 slots start as default Event values; ReadBuffEvents writes into them by packet
        /// index, and ReadBlockEvents swaps this array for one sized to its packet.
        /// </summary>
        public TempData()
        {
            Events = new Event[4096];
        }

        #region Lettura repsonse

        internal ReturnRead ReadOkResponse(byte[] buf)
        {
            try
            {
                // Bytes 0 and 1 are not read; fields start at offset 2 and the last one sits at
                // 44, so the buffer needs at least 45 bytes.
                OkResponse.imx_id = buf[2];
                OkResponse.versione_principale = buf[3];
                OkResponse.versione_revisione = buf[4];

                // Multi-byte values in this reply use the BIG_ENDIAN option of the Utils readers:
                // two bytes at 5 and 6, four bytes at 8 to 11 and 13 to 16.
                OkResponse.installedOptions = Utils.BytesToUInt16(buf, 5, TypeEndian.BIG_ENDIAN);

                OkResponse.installedTerminals = buf[7];
                OkResponse.terminalTypes = Utils.BytesToUInt32(buf, 8, TypeEndian.BIG_ENDIAN);

                OkResponse.installedSirens = buf[12];
                OkResponse.terminalStarlight = Utils.BytesToUInt32(buf, 13, TypeEndian.BIG_ENDIAN);

                // MAC, UID and sirenID get new arrays on every call, so a caller holding an array
                // from an earlier call keeps the old bytes.
                OkResponse.MAC = new byte[6];
                for (int i = 0; i < 6; i++)
                    OkResponse.MAC[i] = buf[17 + i];

                OkResponse.UID = new byte[12];
                for (int i = 0; i < 12; i++)
                    OkResponse.UID[i] = buf[23 + i];

                OkResponse.installedIplus = buf[35];

                OkResponse.sirenID = new byte[8];
                for (int i = 0; i < 8; i++)
                    OkResponse.sirenID[i] = buf[36 + i];

                OkResponse.prgCodiceAbbinamentoGruppi = buf[44];

                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException e)
            {
                // An index past the end of buf is neither an InvalidCastException nor an
                // OverflowException, so a short buffer lands in the last branch as
                // GENERIC_EXCEPTION.
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        // Lettura Responde CentraleSystemData = 0xA7
        internal ReturnRead ReadSystemData(byte[] buf)
        {
            try
            {
                // Unlike ReadOkResponse this layout also uses byte 1; offsets 2 to 12 match the OK
                // reply, after which two voltages and the state byte push the remaining fields
                // further along.
                SystemData.vettore_comunicazione = buf[1];
                SystemData.imx_id = buf[2];
                SystemData.versione_principale = buf[3];
                SystemData.versione_revisione = buf[4];

                SystemData.installedOptions = Utils.BytesToUInt16(buf, 5, TypeEndian.BIG_ENDIAN);

                SystemData.installedTerminals = buf[7];
                SystemData.terminalTypes = Utils.BytesToUInt32(buf, 8, TypeEndian.BIG_ENDIAN);

                SystemData.installedSirens = buf[12];
                SystemData.powerSupplyVoltage = Utils.BytesToUInt16(buf, 13, TypeEndian.BIG_ENDIAN);
                SystemData.batteryVoltage = Utils.BytesToUInt16(buf, 15, TypeEndian.BIG_ENDIAN);

                SystemData.systemState = buf[17];
                SystemData.terminalStarlight = Utils.BytesToUInt32(buf, 18, TypeEndian.BIG_ENDIAN);

                // The system name is kept as 48 raw bytes from 22 to 69; no text decoding happens
                // here.
                SystemData.prgNomeSistema = new byte[48];
                for (int i = 0; i < 48; i++)
                    SystemData.prgNomeSistema[i] = buf[22 + (i)];

                // 80 two-byte entries fill offsets 70 to 229 and use the LITTLE_ENDIAN option,
                // unlike the BIG_ENDIAN fields before them; entry 3, for example, comes from bytes
                // 76 and 77.
                SystemData.prgCanaleIndirizzo = new ushort[80];
                for (int i = 0; i < 80; i++)
                    SystemData.prgCanaleIndirizzo[i] = Utils.BytesToUInt16(buf, 70 + i * 2, TypeEndian.LITTLE_ENDIAN);

                // 80 single bytes at 230 to 309, one per index like the 80 entries just read.
                SystemData.prgCanaleDispositivo = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemData.prgCanaleDispositivo[i] = buf[230 + i];

                SystemData.installedIplus = buf[310];

                // The block at 311 to 339 exists only from version 9.58: 9.57 skips it, 9.58 and
                // 10.0 read it. The test uses versione_principale and versione_revisione decoded
                // above from bytes 3 and 4, so those assignments must come first.
                if ((SystemData.versione_principale > 9) || ((SystemData.versione_principale == 9) && (SystemData.versione_revisione >= 58)))
                {
                    SystemData.LastProgrammingToken = Utils.BytesToUInt32(buf, 311, TypeEndian.BIG_ENDIAN);
                    SystemData.user = buf[315];
                    SystemData.PrgCodiceLivelloAccesso = Utils.BytesToUInt32(buf, 316, TypeEndian.BIG_ENDIAN);
                    SystemData.SirenID = new byte[8];
                    for (int i = 0; i < 8; i++)
                        SystemData.SirenID[i] = buf[320 + i];

                    SystemData.UID = new byte[12];
                    for (int i = 0; i < 12; i++)
                        SystemData.UID[i] = buf[328 + i];
                }

                // The device type from byte 2, via Utils.TipoCentrale, picks the threshold for the
                // two 16-byte tables at 340 to 371: 11.10 for IMX, 1.10 for GATE; any other type
                // never reads them. A skipped block leaves its fields as an earlier call stored
                // them.
                if (Utils.TipoCentrale(buf[2]) == Utils.EnumTipoDevice.IMX)
                {
                    if ((SystemData.versione_principale > 11) || ((SystemData.versione_principale == 11) && (SystemData.versione_revisione >= 10)))
                    {
                        SystemData.prgWlinkSireneTipo = new byte[16];
                        for (int i = 0; i < 16; i++)
                            SystemData.prgWlinkSireneTipo[i] = buf[340 + i];

                        SystemData.prgWlinkTerminaliTipo = new byte[16];
                        for (int i = 0; i < 16; i++)
                            SystemData.prgWlinkTerminaliTipo[i] = buf[356 + i];
                    }
                }
                else if (Utils.TipoCentrale(buf[2]) == Utils.EnumTipoDevice.GATE)
                {
                    if ((SystemData.versione_principale > 1) || ((SystemData.versione_principale == 1) && (SystemData.versione_revisione >= 10)))
                    {
                        SystemData.prgWlinkSireneTipo = new byte[16];
                        for (int i = 0; i < 16; i++)
                            SystemData.prgWlinkSireneTipo[i] = buf[340 + i];

                        SystemData.prgWlinkTerminaliTipo = new byte[16];
                        for (int i = 0; i < 16; i++)
                            SystemData.prgWlinkTerminaliTipo[i] = buf[356 + i];
                    }
                }

                // READ_OK only means every offset reached was inside the buffer; the values
                // themselves are not checked.
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        // Lettura Responde CentraleClockRequest = 0xB7
        internal ReturnRead ReadClockRequest(byte[] buf)
        {
            try
            {
                // Fields run from byte 5 to 11 as hours, minutes, seconds, weekday, day of month,
                // month and year, so the buffer needs 12 bytes; bytes 0 to 4 are not read.
                ClockRequest.ore = buf[5];
                ClockRequest.minuti = buf[6];
                ClockRequest.secondi = buf[7];
                ClockRequest.giorno_settimanale = buf[8];
                ClockRequest.giorno_del_mese = buf[9];
                ClockRequest.mese = buf[10];
                ClockRequest.anno = buf[11];

                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        // Scrittura dati per ClockCommand
        internal byte[] WriteClockCommand()
        {
            try
            {
                // The outgoing payload has six bytes and leaves out giorno_settimanale, so its
                // order differs from the reply read above: day of month goes to index 3 here but
                // comes from byte 9 there.
                byte[] buf = new byte[6];
                buf[0] = ClockRequest.ore;
                buf[1] = ClockRequest.minuti;
                buf[2] = ClockRequest.secondi;
                buf[3] = ClockRequest.giorno_del_mese;
                buf[4] = ClockRequest.mese;
                buf[5] = ClockRequest.anno;
                return buf;
            }
            catch (Exception)
            {
                throw;
            }

        }

        // Lettura Responde BufferWarning 0x5x
        internal ReturnRead ReadWarning(byte[] buf)
        {
            try
            {
                // The whole buffer is decoded as ASCII and only the text before the first zero
                // byte is kept, so bytes 'O', 'K', 0, 'X' give "OK". Without a zero byte the whole
                // buffer is used, an empty buffer gives an empty string, and bytes above 127
                // decode as '?'.
                string objString = Encoding.ASCII.GetString(buf);
                string[] stringSplit = objString.Split(new char[] { (char)0 }); // Solo la prima stringa
                Warning = stringSplit[0];
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        // Lettura Responde SystemCheck 0x97
        internal ReturnRead ReadSystemCheck(byte[] buf, int version, int revision, byte deviceID)
        {
            try
            {
                // This payload is indexed from 0 with no leading bytes skipped; the unconditional
                // part runs through byte 681, so a shorter buffer stops partway with
                // GENERIC_EXCEPTION.
                SystemCheck.PowerSupplyVoltage = Utils.BytesToUInt16(buf, 0, TypeEndian.BIG_ENDIAN);
                SystemCheck.BatteryVoltage = Utils.BytesToUInt16(buf, 2, TypeEndian.BIG_ENDIAN);

                SystemCheck.AperturaLinee = Utils.BytesToUInt16(buf, 4, TypeEndian.BIG_ENDIAN);

                SystemCheck.AperturaCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AperturaCanali[i] = buf[6 + i];

                SystemCheck.AperturaCanaliC1 = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AperturaCanaliC1[i] = buf[16 + i];

                SystemCheck.AperturaCanaliC2 = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AperturaCanaliC2[i] = buf[26 + i];

                SystemCheck.RadioControl = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.RadioControl[i] = buf[36 + i];

                SystemCheck.PrgLineaStato = new byte[16];
                for (int i = 0; i < 16; i++)
                    SystemCheck.PrgLineaStato[i] = buf[116 + i];

                SystemCheck.PrgCanaleStato = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.PrgCanaleStato[i] = buf[132 + i];

                SystemCheck.OutStateRequest1 = buf[212];
                SystemCheck.OutStateRequest2 = buf[213];
                SystemCheck.OutStateRequest3 = buf[214];
                SystemCheck.OutStateRequest4 = buf[215];
                SystemCheck.OutStateRequest5 = buf[216];
                SystemCheck.OutStateRequest6 = buf[217];

                SystemCheck.RecordedAnomalyState = new byte[16];
                for (int i = 0; i < 16; i++)
                    SystemCheck.RecordedAnomalyState[i] = buf[218 + i];

                // The 16 values at 234 to 265 and BatteryConnectVoltage at 277 and 278 use the
                // LITTLE_ENDIAN option, while the three values at offsets 0 to 5 use BIG_ENDIAN.
                SystemCheck.InputVoltage = new ushort[16];
                for (int i = 0; i < 16; i++)
                    SystemCheck.InputVoltage[i] = Utils.BytesToUInt16(buf, 234 + i * 2, TypeEndian.LITTLE_ENDIAN);

                SystemCheck.FastswitchControl = new byte[8];
                for (int i = 0; i < 8; i++)
                    SystemCheck.FastswitchControl[i] = buf[266 + i];

                SystemCheck.devicetype = buf[274];
                SystemCheck.RssiRx = buf[275];
                SystemCheck.RssiTx = buf[276];

                SystemCheck.BatteryConnectVoltage = Utils.BytesToUInt16(buf, 277, TypeEndian.LITTLE_ENDIAN);
                SystemCheck.TamperState = buf[279];

                SystemCheck.RssiRxChannel = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.RssiRxChannel[i] = buf[280 + i];

                SystemCheck.RssiTxChannel = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.RssiTxChannel[i] = buf[360 + i];

                SystemCheck.IpAdr = new byte[4];
                for (int i = 0; i < 4; i++)
                    SystemCheck.IpAdr[i] = buf[440 + i];

                SystemCheck.LastRemoteReceived = buf[444];
                SystemCheck.RssiRxCrypto = buf[445];
                SystemCheck.RssiTxCrypto = buf[446];

                SystemCheck.AperturaCanaliInerziali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AperturaCanaliInerziali[i] = buf[447 + i];

                SystemCheck.RadioInertialControl = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.RadioInertialControl[i] = buf[457 + i];

                SystemCheck.BatterieScaricheCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.BatterieScaricheCanali[i] = buf[537 + i];

                SystemCheck.SupervisioniFallite = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.SupervisioniFallite[i] = buf[547 + i];

                SystemCheck.AllarmeTamperCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AllarmeTamperCanali[i] = buf[557 + i];

                SystemCheck.AllarmeMaskCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AllarmeMaskCanali[i] = buf[567 + i];

                SystemCheck.AllarmeVibroCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AllarmeVibroCanali[i] = buf[577 + i];

                SystemCheck.AllarmeRimozioneCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AllarmeRimozioneCanali[i] = buf[587 + i];

                // Five single status bytes at 597 to 601, then 80 bytes at 602 to 681 close the
                // part read for every version.
                SystemCheck.AppCloudConnected = buf[597];
                SystemCheck.LastCloudConnection = buf[598];
                SystemCheck.GprsConnectionState = buf[599];
                SystemCheck.LastGprsCloudConnection = buf[600];
                SystemCheck.GprsCloudError = buf[601];

                SystemCheck.UltimoStatoCanali = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.UltimoStatoCanali[i] = buf[602 + i];

                // Optional blocks are nested by firmware threshold using the version and revision
                // passed in, not bytes of buf: 9.41 adds 682 to 691, 9.56 adds 692 to 704, 9.61
                // adds 705 to 864, major 11 adds 865 to 874. So 9.58 reads the first two and
                // stops, and 10.0 reads through 864 but not the last block. A device for which
                // Utils.DeviceIsGate is true passes every test.
                if ((version > 9) || ((version == 9) && (revision >= 41)) || Utils.DeviceIsGate(deviceID))
                {
                    SystemCheck.StatoTamperCanali = new byte[10];
                    for (int i = 0; i < 10; i++)
                        SystemCheck.StatoTamperCanali[i] = buf[682 + i];

                    if ((version > 9) || ((version == 9) && (revision >= 56)) || Utils.DeviceIsGate(deviceID))
                    {
                        SystemCheck.StazionamentoCanali = new byte[10];
                        for (int i = 0; i < 10; i++)
                            SystemCheck.StazionamentoCanali[i] = buf[692 + i];

                        SystemCheck.LastStationaryChannelIndex = buf[702];
                        SystemCheck.LastStationaryChannelMeasure = buf[703];
                        SystemCheck.LastStationaryChannelSignal = buf[704];

                        if ((version > 9) || ((version == 9) && (revision >= 61)) || Utils.DeviceIsGate(deviceID))
                        {

                            SystemCheck.LinkRxChannel = new byte[80];
                            for (int i = 0; i < 80; i++)
                                SystemCheck.LinkRxChannel[i] = buf[705 + i];

                            SystemCheck.LinkTxChannel = new byte[80];
                            for (int i = 0; i < 80; i++)
                                SystemCheck.LinkTxChannel[i] = buf[785 + i];

                            // This innermost test checks only the major version, so any revision
                            // of 11 or later qualifies.
                            if (version >= 11 || Utils.DeviceIsGate(deviceID))
                            {
                                SystemCheck.AllarmeTemperaturaCanali = new byte[10];
                                for (int i = 0; i < 10; i++)
                                    SystemCheck.AllarmeTemperaturaCanali[i] = buf[865 + i];
                            }
                        }
                    }
                }
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        //Lettura Responde BufferEventi solo per COm Seriale 0x35
        internal ReturnRead ReadBuffEvents(byte[] buf, int indexPack, int nrEventi = 64)
        {
            try
            {
                
                // nrEventi events of 8 bytes are read per packet: 64 (512 bytes) on iMX, 32 on
                // Solo Lite. With 64, indexPack selects
                // the 64-slot block, so indexPack 3 fills slots 192 to 255. An index past the
                // current array length, such as above 63 with 4096 slots or any block after
                // ReadBlockEvents has shrunk the array, ends as GENERIC_EXCEPTION with earlier
                // slots already written.
                for (int i = 0; i < nrEventi; i++)
                {
                    Event CacheEvent;
                    // Each record takes 8 bytes from offset i*8: day, month, year, hours, minutes,
                    // seconds, then the two event bytes, so the packet must hold nrEventi*8 bytes.
                    CacheEvent.giorno = buf[(i * 8) + 0];
                    CacheEvent.mese = buf[(i * 8) + 1];
                    CacheEvent.anno = buf[(i * 8) + 2];
                    CacheEvent.ore = buf[(i * 8) + 3];
                    CacheEvent.minuti = buf[(i * 8) + 4];
                    CacheEvent.secondi = buf[(i * 8) + 5];
                    CacheEvent.evento = buf[(i * 8) + 6];
                    CacheEvent.evento1 = buf[(i * 8) + 7];
                    // With nrEventi 32, indexPack 2 fills slots 64 to 95; each call writes only
                    // its own slot range and leaves the others untouched.
                    Events[i + indexPack * nrEventi] = CacheEvent;
                }
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        //Lettura Responde BufferEventi solo per COm GPRS 0x3D
        internal ReturnRead ReadBlockEvents(byte[] buf)
        {
            try
            {
                int headerLen = 4;
                // Records follow a 4-byte header; integer division drops a trailing partial
                // record, so 90 bytes give (90 - 4) / 8 = 10 events with 6 bytes left over.
                int numEvents = (buf.Length - headerLen) / 8;
                // The four header bytes are combined with byte 0 as the lowest, so 0x10 0x00 0x00
                // 0x00 gives 16; a buffer under 4 bytes fails here with GENERIC_EXCEPTION.
                int totalEvents = (int)(buf[0] | (buf[1] << 8) | (buf[2] << 16) | (buf[3] << 24));
                // The existing array is replaced by one holding just this packet, so events stored
                // earlier by ReadBuffEvents are gone and later ReadBuffEvents calls index into
                // this shorter array.
                Events = new Event[numEvents];
                for (int i = 0; i < numEvents; i++)
                {
                    Event CacheEvent;
                    // Same 8-byte record layout as ReadBuffEvents, shifted past the header: event
                    // i starts at 4 + 8*i, so the second event reads bytes 12 to 19.
                    CacheEvent.giorno = buf[(i * 8) + headerLen + 0];
                    CacheEvent.mese = buf[(i * 8) + headerLen + 1];
                    CacheEvent.anno = buf[(i * 8) + headerLen + 2];
                    CacheEvent.ore = buf[(i * 8) + headerLen + 3];
                    CacheEvent.minuti = buf[(i * 8) + headerLen + 4];
                    CacheEvent.secondi = buf[(i * 8) + headerLen + 5];
                    CacheEvent.evento = buf[(i * 8) + headerLen + 6];
                    CacheEvent.evento1 = buf[(i * 8) + headerLen + 7];
                    Events[i] = CacheEvent;
                }
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        // Lettura Responde SimState 0xAD
        internal ReturnRead ReadSimState(byte[] buf, int version, int revision, byte deviceID)
        {
            try
            {
                // Like ReadSystemCheck this payload starts at byte 0; every field through byte 169
                // is read regardless of version.
                SimState.GsmOperator = buf[0];
                SimState.GsmSignal = buf[1];

                SimState.PrgCommCountdownPrepagata = buf[2];
                // The two bytes at 3 and 4 use BIG_ENDIAN; the next 161 bytes, 6 to 166, are
                // copied raw into LastCreditString without text decoding.
                SimState.CountdownSimPrepagata = Utils.BytesToUInt16(buf, 3, TypeEndian.BIG_ENDIAN);
                SimState.TimeoutSimPrepagata = buf[5];

                SimState.LastCreditString = new byte[161];
                for (int i = 0; i < 161; i++)
                    SimState.LastCreditString[i] = buf[i + 6];


                SimState.GprsConnectionState = buf[167];
                SimState.GprsCloudError = buf[168];
                SimState.GsmAccessTechnology = buf[169];

                // The 5-byte block at 170 to 174 depends on device kind: non-GATE devices need
                // 11.11 or later (0x0B is 11), GATE devices 1.11 or later. A non-GATE 11.10, for
                // example, skips it, the buffer may end at byte 169, and MobileNetworkCode keeps
                // its earlier value.
                bool hasMobile_network_code = false;
                if ((version > 0x0B || (version == 0x0B && revision >= 11)) && !Utils.DeviceIsGate(deviceID))
                {
                    hasMobile_network_code = true;
                }
                if ((version > 0x01 || (version == 0x01 && revision >= 11)) && Utils.DeviceIsGate(deviceID))
                {
                    hasMobile_network_code = true;
                }

                if (hasMobile_network_code)
                {
                    SimState.MobileNetworkCode = new byte[5];
                    for (int i = 0; i < 5; i++)
                        SimState.MobileNetworkCode[i] = buf[170 + i];
                }

                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }



        #endregion

    }
}
