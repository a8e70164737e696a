/*
 * Decodes fixed-layout byte responses from a central unit into the state holders kept as public
 * fields, and builds the one outgoing clock payload from that state. Each Read method takes a
 * received buffer and copies bytes at hard-coded offsets into one holder: OkResponse, SystemData,
 * ClockRequest, SystemCheck, SimState, Warning or Events. It then returns a ReturnRead code rather
 * than throwing, and logs any decode error with Debug.WriteLine. Several layouts grow with
 * firmware version and revision or with device type, so a shorter buffer is acceptable only for
 * older units. Fields written before a failure keep their new values, so a failed read can leave a
 * holder half updated. WriteClockCommand serializes whatever ClockRequest holds at the time of the
 * call.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Text.Json.Serialization;
using SoloLite;

using static SoloLite.Utils;

namespace iMX
{
    /* contains reference to the data of a system */
    public class TempData
    {
        /* Constructor */
        public TempData()
        {
            // Events starts with 2048 slots, room for 64 packs of 32 records filled by
            // ReadBuffEvents; ReadBlockEvents later replaces it with an array sized to its own
            // buffer. Warning starts empty so it is not null before ReadWarning runs; the other
            // holders are not created here.
            Events = new Event[2048];
            Warning = "";
            OutputState = new byte[6];
            FwData = new FirmwareUpgradeInfo();
            SnapshotData = new SnapshotDataInfo();
        }

        /* Internal system data */
        public uint IndiceProssimoEvento;
        /// <summary>
        /// Filled at pack offsets by ReadBuffEvents or replaced as a whole by ReadBlockEvents.
        /// </summary>
        public Event[] Events;
        public OkResponse OkResponse;
        public SystemData SystemData;
        public Names Names;
        public ClockRequest ClockRequest;
        public byte SystemState;
        /// <summary>
        /// Holds the text before the first NUL of the last buffer given to ReadWarning.
        /// </summary>
        public string Warning;
        public SystemCheck SystemCheck;
        public byte[] OutputState;
        public SimState SimState;
        /// <summary>
        /// Separate from SimState.PrgCommCountdownPrepagata, which is the one ReadSimState fills.
        /// </summary>
        public byte PrgCommCountdownPrepagata;

        /* manage firmware upgrade */
        public FirmwareUpgradeInfo FwData;

        /* managing system snapshot data */
        public SnapshotDataInfo SnapshotData;

        /* read ok response */
        internal ReturnRead ReadOkResponse(byte[] buf)
        {
            // Layout: unit id and major and revision version at bytes 2..4, then counts and masks
            // up to byte 44, so buf needs at least 45 bytes; bytes 0 and 1 are not read.
            try
            {
                OkResponse.imx_id = (buf[2]);
                OkResponse.versione_principale = (buf[3]);
                OkResponse.versione_revisione = (buf[4]);
                // Multi-byte values here are all passed BIG_ENDIAN: bytes 5..6 for options, and
                // 8..11 and 13..16 for the two 32-bit masks.
                OkResponse.installedOptions = (BytesToUInt16(buf, 5, TypeEndian.BIG_ENDIAN));
                OkResponse.installedTerminals = (buf[7]);
                OkResponse.terminalTypes = (BytesToUInt32(buf, 8, TypeEndian.BIG_ENDIAN));
                OkResponse.installedSirens = (buf[12]);
                OkResponse.terminalStarlight = (BytesToUInt32(buf, 13, TypeEndian.BIG_ENDIAN));
                // MAC (17..22), UID (23..34) and sirenID (36..43) get fresh arrays on each call,
                // so arrays a caller took from an earlier read are not altered.
                OkResponse.MAC = new byte[6];
                for (int i = 0; i < 6; i++)
                    OkResponse.MAC[i] = (buf[17 + i]);
                OkResponse.UID = new byte[12];
                for (int i = 0; i < 12; i++)
                    OkResponse.UID[i] = (buf[23 + i]);
                OkResponse.installedIplus = (buf[35]);
                OkResponse.sirenID = new byte[8];
                for (int i = 0; i < 8; i++)
                    OkResponse.sirenID[i] = (buf[36 + i]);
                OkResponse.prgCodiceAbbinamentoGruppi = (buf[44]);
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception ex)
            {
                // A null buf, or one too short for the offsets above, throws
                // (NullReferenceException or IndexOutOfRangeException) and lands here as
                // GENERIC_EXCEPTION, with earlier fields already overwritten.
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        /* read system data response */
        internal ReturnRead ReadSystemData(byte[] buf)
        {
            // The fixed part spans bytes 1..310, so buf needs 311 bytes; the optional blocks below
            // raise this to 340 and then 372. Byte 2 holds the unit id, which also selects the
            // device type further down.
            try
            {
                SystemData.vettore_comunicazione = (buf[1]);
                SystemData.imx_id = (buf[2]);
                SystemData.versione_principale = (buf[3]);
                SystemData.versione_revisione = (buf[4]);
                SystemData.installedOptions = (BytesToUInt16(buf, 5, TypeEndian.BIG_ENDIAN));
                SystemData.installedTerminals = (buf[7]);
                SystemData.terminalTypes = (BytesToUInt32(buf, 8, TypeEndian.BIG_ENDIAN));
                SystemData.installedSirens = (buf[12]);
                SystemData.powerSupplyVoltage = (BytesToUInt16(buf, 13, TypeEndian.BIG_ENDIAN));
                SystemData.batteryVoltage = (BytesToUInt16(buf, 15, TypeEndian.BIG_ENDIAN));
                SystemData.systemState = (buf[17]);
                SystemData.terminalStarlight = (BytesToUInt32(buf, 18, TypeEndian.BIG_ENDIAN));
                SystemData.prgNomeSistema = new byte[48];
                for (int i = 0; i < 48; i++)
                    SystemData.prgNomeSistema[i] = (buf[22 + i]);
                SystemData.prgCanaleIndirizzo = new ushort[80];
                // 80 channel addresses of two bytes each, passed LITTLE_ENDIAN unlike the
                // big-endian scalars above, covering bytes 70..229. Channel i uses byte 70+2i, so
                // channel 3 reads bytes 76 and 77.
                for (int i = 0; i < 80; i++)
                    SystemData.prgCanaleIndirizzo[i] = (BytesToUInt16(buf, 70 + i * 2, TypeEndian.LITTLE_ENDIAN));
                SystemData.prgCanaleDispositivo = new byte[80];
                // One device byte per channel at 230..309, matching prgCanaleIndirizzo by index.
                for (int i = 0; i < 80; i++)
                    SystemData.prgCanaleDispositivo[i] = (buf[230 + i]);
                SystemData.installedIplus = (buf[310]);
                // The version gate compares the major number first and then the revision: 10.0 and
                // 9.58 pass, but 9.57 does not. When it is skipped, the token, user, access level,
                // SirenID and UID keep whatever they held before, since nothing resets them.
                if ((SystemData.versione_principale > 9) || ((SystemData.versione_principale == 9) && (SystemData.versione_revisione >= 58)))
                {
                    SystemData.LastProgrammingToken = (BytesToUInt32(buf, 311, TypeEndian.BIG_ENDIAN));
                    SystemData.user = (buf[315]);
                    SystemData.PrgCodiceLivelloAccesso = (BytesToUInt32(buf, 316, TypeEndian.BIG_ENDIAN));
                    SystemData.SirenID = new byte[8];
                    for (int i = 0; i < 8; i++)
                        SystemData.SirenID[i] = (buf[320 + i]);
                    SystemData.UID = new byte[12];
                    for (int i = 0; i < 12; i++)
                        SystemData.UID[i] = (buf[328 + i]);
                }
                // Both device kinds have the Wlink type tables at 340..355 and 356..371, but the
                // threshold differs: IMX needs 11.10 or later and GATE needs 1.10 or later. Any
                // other type from TipoCentrale skips them. A GATE at 1.10 fails the 9.58 check
                // above, so bytes 311..339 are skipped while 340..371 are still decoded.
                if (Utils.TipoCentrale(buf[2]) == Utils.EnumTipoDevice.IMX)
                {
                    if ((SystemData.versione_principale > 11) || ((SystemData.versione_principale == 11) && (SystemData.versione_revisione >= 10)))
                    {
                        SystemData.prgWlinkSireneTipo = new byte[16];
                        for (int i = 0; i < 16; i++)
                            SystemData.prgWlinkSireneTipo[i] = (buf[340 + i]);
                        SystemData.prgWlinkTerminaliTipo = new byte[16];
                        for (int i = 0; i < 16; i++)
                            SystemData.prgWlinkTerminaliTipo[i] = (buf[356+i]);
                    }
                }
                else if (Utils.TipoCentrale(buf[2]) == Utils.EnumTipoDevice.GATE)
                    if ((SystemData.versione_principale > 1) || ((SystemData.versione_principale == 1) && (SystemData.versione_revisione >= 10)))
                    {
                        SystemData.prgWlinkSireneTipo = new byte[16];
                        for (int i = 0; i < 16; i++)
                            SystemData.prgWlinkSireneTipo[i] = (buf[340 + i]);
                        SystemData.prgWlinkTerminaliTipo = new byte[16];
                        for (int i = 0; i < 16; i++)
                            SystemData.prgWlinkTerminaliTipo[i] = (buf[356 + i]);
                    }
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        /* read clock request */
        internal ReturnRead ReadClockRequest(byte[] buf)
        {
            // Time fields start at byte 5 in the order hour, minute, second, weekday, day of
            // month, month, year, so buf needs 12 bytes; bytes 0..4 are not read.
            try
            {
                ClockRequest.ore = (buf[5]);
                ClockRequest.minuti = (buf[6]);
                ClockRequest.secondi = (buf[7]);
                ClockRequest.giorno_settimanale = (buf[8]);
                ClockRequest.giorno_del_mese = (buf[9]);
                ClockRequest.mese = (buf[10]);
                ClockRequest.anno = (buf[11]);
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        /* write clock response */
        internal byte[] WriteClockCommand()
        {
            try
            {
                // Six-byte payload ordered hour, minute, second, day of month, month, year. The
                // weekday decoded by ReadClockRequest is not included, and each value is copied as
                // stored with no range check.
                byte[] data = new byte[6];
                data[0] = ClockRequest.ore;
                data[1] = ClockRequest.minuti;
                data[2] = ClockRequest.secondi;
                data[3] = ClockRequest.giorno_del_mese;
                data[4] = ClockRequest.mese;
                data[5] = ClockRequest.anno;
                return data;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /* read warning */
        internal ReturnRead ReadWarning(byte[] buf)
        {
            try
            {
                // Encoding.ASCII turns bytes above 0x7F into '?', and NUL bytes survive as '\0'
                // for the split below.
                string decoded_string = Encoding.ASCII.GetString(buf);

                //only de first part of decoded_string will be showed 
                string[] decoded_strings = decoded_string.Split('\0');
                // Only the text before the first NUL is kept: bytes 'L','O','W',0,0 give "LOW". An
                // empty buffer, or one that starts with NUL, gives an empty string rather than
                // null, because Split always returns at least one element.
                Warning = decoded_strings[0];
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        /* read system check */
        internal ReturnRead ReadSystemCheck(byte[] buf, int version, int revision, byte deviceID)
        {
            // version, revision and deviceID come from the caller, not from SystemData, so they
            // must describe the unit that produced buf. The fixed part runs to byte 681, so buf
            // needs 682 bytes; each version step below raises the needed length.
            try
            {
                // The two supply voltages at 0..3 and AperturaLinee at 4..5 are passed BIG_ENDIAN,
                // while InputVoltage and BatteryConnectVoltage further on are passed
                // LITTLE_ENDIAN.
                SystemCheck.PowerSupplyVoltage = (BytesToUInt16(buf, 0, TypeEndian.BIG_ENDIAN));
                SystemCheck.BatteryVoltage = (BytesToUInt16(buf, 2, TypeEndian.BIG_ENDIAN));
                SystemCheck.AperturaLinee = (BytesToUInt16(buf, 4, TypeEndian.BIG_ENDIAN));
                // Blocks follow back to back with no gaps: 6..15, 16..25, 26..35, then
                // RadioControl at 36..115, and so on up to UltimoStatoCanali ending at 681.
                SystemCheck.AperturaCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AperturaCanali[i] = (buf[6 + i]);
                SystemCheck.AperturaCanaliC1 = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AperturaCanaliC1[i] = (buf[16 + i]);
                SystemCheck.AperturaCanaliC2 = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AperturaCanaliC2[i] = (buf[26 + i]);
                SystemCheck.RadioControl = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.RadioControl[i] = (buf[36 + i]);
                SystemCheck.PrgLineaStato = new byte[16];
                for (int i = 0; i < 16; i++)
                    SystemCheck.PrgLineaStato[i] = (buf[116 + i]);
                SystemCheck.PrgCanaleStato = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.PrgCanaleStato[i] = (buf[132 + i]);
                SystemCheck.OutStateRequest1 = (buf[212]);
                SystemCheck.OutStateRequest2 = (buf[213]);
                SystemCheck.OutStateRequest3 = (buf[214]);
                SystemCheck.OutStateRequest4 = (buf[215]);
                SystemCheck.OutStateRequest5 = (buf[216]);
                SystemCheck.OutStateRequest6 = (buf[217]);
                SystemCheck.RecordedAnomalyState = new byte[16];
                for (int i = 0; i < 16; i++)
                    SystemCheck.RecordedAnomalyState[i] = (buf[218 + i]);
                SystemCheck.InputVoltage = new ushort[16];
                // 16 little-endian values at 234..265; entry i uses bytes 234+2i and 235+2i.
                for (int i = 0; i < 16; i++)
                    SystemCheck.InputVoltage[i] = (BytesToUInt16(buf, 234 + i * 2, TypeEndian.LITTLE_ENDIAN));
                SystemCheck.FastswitchControl = new byte[8];
                for (int i = 0; i < 8; i++)
                    SystemCheck.FastswitchControl[i] = (buf[266 + i]);
                SystemCheck.devicetype = (buf[274]);
                SystemCheck.RssiRx = (buf[275]);
                SystemCheck.RssiTx = (buf[276]);
                // Little-endian value at bytes 277..278, between the two RSSI bytes and
                // TamperState.
                SystemCheck.BatteryConnectVoltage = (BytesToUInt16(buf, 277, TypeEndian.LITTLE_ENDIAN));
                SystemCheck.TamperState = (buf[279]);
                SystemCheck.RssiRxChannel = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.RssiRxChannel[i] = (buf[280 + i]);
                SystemCheck.RssiTxChannel = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.RssiTxChannel[i] = (buf[360 + i]);
                SystemCheck.IpAdr = new byte[4];
                for (int i = 0; i < 4; i++)
                    SystemCheck.IpAdr[i] = (buf[440 + i]);
                SystemCheck.LastRemoteReceived = (buf[444]);
                SystemCheck.RssiRxCrypto = (buf[445]);
                SystemCheck.RssiTxCrypto = (buf[446]);
                SystemCheck.AperturaCanaliInerziali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AperturaCanaliInerziali[i] = (buf[447 + i]);
                SystemCheck.RadioInertialControl = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.RadioInertialControl[i] = (buf[457 + i]);
                SystemCheck.BatterieScaricheCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.BatterieScaricheCanali[i] = (buf[537 + i]);
                SystemCheck.SupervisioniFallite = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.SupervisioniFallite[i] = (buf[547 + i]);
                SystemCheck.AllarmeTamperCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AllarmeTamperCanali[i] = (buf[557 + i]);
                SystemCheck.AllarmeMaskCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AllarmeMaskCanali[i] = (buf[567 + i]);
                SystemCheck.AllarmeVibroCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AllarmeVibroCanali[i] = (buf[577 + i]);
                SystemCheck.AllarmeRimozioneCanali = new byte[10];
                for (int i = 0; i < 10; i++)
                    SystemCheck.AllarmeRimozioneCanali[i] = (buf[587 + i]);
                SystemCheck.AppCloudConnected = (buf[597]);
                SystemCheck.LastCloudConnection = (buf[598]);
                SystemCheck.GprsConnectionState = (buf[599]);
                SystemCheck.LastGprsCloudConnection = (buf[600]);
                SystemCheck.GprsCloudError = (buf[601]);
                SystemCheck.UltimoStatoCanali = new byte[80];
                for (int i = 0; i < 80; i++)
                    SystemCheck.UltimoStatoCanali[i] = (buf[602 + i]);
                // Each nested block is reached only if the one around it was, so the thresholds
                // rise: 9.41 adds bytes 682..691, 9.56 adds 692..704, 9.61 adds 705..864, and
                // major 11 adds 865..874. A gate device passes every level whatever its version.
                // For example, version 9 revision 58 decodes the tamper and stationary data and
                // stops before the link tables, so it needs 705 bytes. Skipped arrays keep their
                // earlier contents.
                if (((version > 9) || ((version == 9) && (revision >= 41))) || Utils.DeviceIsGate(deviceID))
                {
                    SystemCheck.StatoTamperCanali = new byte[10];
                    for (int i = 0; i < 10; i++)
                        SystemCheck.StatoTamperCanali[i] = (buf[682 + i]);

                    if (((version > 9) || ((version == 9) && (revision >= 56))) || Utils.DeviceIsGate(deviceID))
                    {
                        SystemCheck.StazionamentoCanali = new byte[10];
                        for (int i = 0; i < 10; i++)
                            SystemCheck.StazionamentoCanali[i] = (buf[692 + i]);

                        SystemCheck.LastStationaryChannelIndex = (buf[702]);
                        SystemCheck.LastStationaryChannelMeasure = (buf[703]);
                        SystemCheck.LastStationaryChannelSignal = (buf[704]);

                        if (((version > 9) || ((version == 9) && (revision >= 61))) || Utils.DeviceIsGate(deviceID))
                        {
                            SystemCheck.LinkRxChannel = new byte[80];
                            for (int i = 0; i < 80; i++)
                                SystemCheck.LinkRxChannel[i] = (buf[705 + i]);

                            SystemCheck.LinkTxChannel = new byte[80];
                            for (int i = 0; i < 80; i++)
                                SystemCheck.LinkTxChannel[i] = (buf[785 + i]);
                            
                            // This last step checks only the major number, so any revision of 11
                            // qualifies.
                            if (version >= 11 || Utils.DeviceIsGate(deviceID))
                            {
                                SystemCheck.AllarmeTemperaturaCanali = new byte[10];
                                for (int i = 0; i < 10; i++)
                                    SystemCheck.AllarmeTemperaturaCanali[i] = (buf[865 + i]);
                            }
                        }
                    }
                }
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        /* read single event buffer */
        internal ReturnRead ReadBuffEvents(byte[] buf, int indexPack)
        {
            try
            {
                // Each pack holds 32 records of 8 bytes (day, month, year, hour, minute, second
                // and two event bytes), so buf needs 256 bytes.
                int nrEventi = 32;

                for (int i = 0; i < nrEventi; i++)
                {
                    Event ev = new Event();
                    ev.giorno = buf[i * 8];
                    ev.mese = (buf[1 + i * 8]);
                    ev.anno = (buf[2 + i * 8]);
                    ev.ore = (buf[3 + i * 8]);
                    ev.minuti = (buf[4 + i * 8]);
                    ev.secondi = (buf[5 + i * 8]);
                    ev.evento = (buf[6 + i * 8]);
                    ev.evento1 = (buf[7 + i * 8]);

                    // Records land at indexPack*32+i, so pack 3 fills slots 96..127. With the
                    // initial 2048 slots, indexPack 0..63 fits. After ReadBlockEvents shrinks
                    // Events, a pack index past the new length throws and returns
                    // GENERIC_EXCEPTION, with that pack's earlier records already stored.
                    Events[i + indexPack * nrEventi] = ev;
                }
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        /* read block of event buffer */
        internal ReturnRead ReadBlockEvents(byte[] buf)
        {
            try
            {
                /* read index */
                int indexBuff = 4;
                // Integer division drops a trailing partial record: 87 bytes gives (87-4)/8 = 10
                // events and ignores the last 3 bytes. A 4-byte buffer gives zero events and an
                // empty array.
                int lenEvs = (buf.Length - indexBuff) / 8;
                // The first four bytes form a 32-bit value, least significant byte first. Because
                // buf[3] is read here, a buffer under 4 bytes throws before Events is replaced,
                // leaving the previous array in place.
                int indexNext = buf[0] | buf[1] << 8 | buf[2] << 16 | buf[3] << 24;

                // Replaces the whole array, discarding records gathered by ReadBuffEvents and
                // changing its length from 2048 to lenEvs.
                Events = new Event[lenEvs];

                for (int i = 0; i < lenEvs; i++)
                {
                    Event ev = new Event();
                    // Same 8-byte record layout as ReadBuffEvents, shifted past the 4-byte header.
                    ev.giorno = buf[i * 8 + indexBuff];
                    ev.mese = (buf[1 + i * 8 + indexBuff]);
                    ev.anno = (buf[2 + i * 8 + indexBuff]);
                    ev.ore = (buf[3 + i * 8 + indexBuff]);
                    ev.minuti = (buf[4 + i * 8 + indexBuff]);
                    ev.secondi = (buf[5 + i * 8 + indexBuff]);
                    ev.evento = (buf[6 + i * 8 + indexBuff]);
                    ev.evento1 = (buf[7 + i * 8 + indexBuff]);

                    Events[i] = ev;
                }
                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }

        /* read GSM state */
        internal ReturnRead ReadSimState(byte[] buf, int version, int revision, byte deviceID)
        {
            try
            {
                // Bytes 0..5 hold the operator, the signal, buf[2], a BIG_ENDIAN 16-bit countdown
                // at 3..4 and a timeout at 5.
                SimState.GsmOperator = buf[0];
                SimState.GsmSignal = buf[1];
                SimState.PrgCommCountdownPrepagata = buf[2];
                SimState.CountdownSimPrepagata = BytesToUInt16(buf, 3, TypeEndian.BIG_ENDIAN);
                SimState.TimeoutSimPrepagata = buf[5];
                // The credit text is kept as 161 raw bytes at 6..166 and is not decoded. Bytes
                // 167..169 follow, so buf needs at least 170 bytes.
                SimState.LastCreditString = new byte[161];
                for (int i = 0; i < 161; i++)
                    SimState.LastCreditString[i] = buf[i + 6];
                SimState.GprsConnectionState = buf[167];
                SimState.GprsCloudError = buf[168];
                SimState.GsmAccessTechnology = buf[169];

                bool isMobileNetworkCodeFormat = false;
                // Non-gate units need 11.11 or later and gate units need 1.11 or later; for
                // example, a gate at 1.11 qualifies but a non-gate at 11.10 does not. When the
                // check holds, five bytes at 170..174 are read, raising the minimum length to 175.
                // Otherwise MobileNetworkCode keeps its previous value.
                if (
                    (
                    ((version > 11) || ((version == 11) && (revision >= 11))) &&
                    (!Utils.DeviceIsGate(deviceID))
                    )
                    ||
                    (
                    ((version > 1) || ((version == 1) && (revision >= 11))) &&
                    (Utils.DeviceIsGate(deviceID))
                    )
                    )
                    isMobileNetworkCodeFormat = true;

                if (isMobileNetworkCodeFormat)
                {
                    SimState.MobileNetworkCode = new byte[5];
                    for (int i = 0; i < 5; i++)
                        SimState.MobileNetworkCode[i] = buf[170 + i];
                }

                return ReturnRead.READ_OK;
            }
            catch (InvalidCastException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.CAST_EXCEPTION;
            }
            catch (OverflowException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.OVERFLOW_EXCEPTION;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return ReturnRead.GENERIC_EXCEPTION;
            }
        }
    }
}
