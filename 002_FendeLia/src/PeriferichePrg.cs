/*
 * Holds the programming settings of four device classes and converts each set to and from the raw
 * byte block that carries it. Every class is built either from an existing block, which is parsed
 * field by field, or from null, which loads fixed defaults instead. A serialize method then writes
 * the same fields back in the same order, so a field's position in the block is the only thing
 * that identifies it. PrgRsSentinelInnova and PrgRsVega move whole 32-bit words through the Utils
 * helpers into a 256-byte block. PrgSirenaRs packs bytes by hand, high byte first, into 32 bytes,
 * and PrgStarlight packs them low byte first into 1024 bytes. The nested enums give names to the
 * values and bit masks that the plain numeric properties hold.
 */
using System;

namespace FendeLia
{
    /// <summary>
    /// Keeps 21 unsigned 32-bit settings, and SetProgramming and GetBuffer must list them in the
    /// same order.
    /// </summary>
    public class PrgRsSentinelInnova
    {
        public enum enumLeds
        {
            SOLO_ALLARME = 0,
            SEMPRE_SPENTI,
            SEMPRE_ATTIVI,
            TUTTI_SPENTI
        }

        public enum enumMode
        {
            AND_STANDARD = 0,
            AND_STANDARD_CON_ANTIMASK,
            OR_TECNOLOGIE,
            ONLY_MICROONDA
        }

        public enum enumIR
        {
            SEMPRE_INATTIVO = 0,
            SEMPRE_ATTIVO,
            ATTIVO_SISTEMA_ACCESO
        }

        public enum enumMEMS
        {
            SEMPRE_INATTIVO = 0,
            SEMPRE_ATTIVO,
            ATTIVO_SISTEMA_ACCESO
        }

        /// <summary>
        /// Single-bit masks meant to be OR-ed into Flags and tested with (Flags &amp;
        /// (uint)enumFlags.X) != 0. Here 0x08 is MDU_LOW_GAIN and 0x80 is HIGH_TEMPERATURE_ALARM,
        /// while PrgRsVega.enumFlags gives 0x08 to HIGH_TEMPERATURE_ALARM, so masks from one class
        /// must not be applied to the other.
        /// </summary>
        public enum enumFlags
        {
            SM_SINGLE_PIR = 0x00000001,
            SM_HOT_CLIMATE = 0x00000002,
            MICROWAVE_ALWAYS_ON = 0x00000004,
            MDU_LOW_GAIN = 0x00000008,
            MDU_PROPORTIONAL = 0x00000010,
            MDU_STATIONARY_DETECTION = 0x00000020,
            MDU_STATIONARY_DETECTION_SYSTEM_ON = 0x00000040,
            HIGH_TEMPERATURE_ALARM = 0x00000080
        }

        /// <summary>
        /// RS_Address and RS_BaudRate get no value in the constructor's default branch, so an
        /// object built from null keeps both at zero until the caller assigns them.
        /// </summary>
        public uint RS_Address { get; set; }
        public uint RS_BaudRate { get; set; }
        public uint Sensibilita { get; set; }
        public uint Delay { get; set; }
        public uint Mode { get; set; }
        public uint Leds { get; set; }
        public uint Flags { get; set; }
        public uint Gruppi { get; set; }
        public uint StandBy { get; set; }
        public uint IR { get; set; }
        public uint IR_Sensibilita { get; set; }
        public uint Mems { get; set; }
        public uint Mems_Sensibilita { get; set; }
        public uint Mems_Pulse { get; set; }
        public uint Mems_Integration { get; set; }
        public uint RsProtocol { get; set; }
        public uint Min_Distance { get; set; }
        public uint Max_Distance { get; set; }
        public uint Stationary_Threshold { get; set; }
        public uint Min_Stationary_Distance { get; set; }
        public uint Max_Stationary_Distance { get; set; }
        byte[] Free { get; set; }

        /// <summary>
        /// A non-null program is parsed by SetProgramming and none of the defaults below are
        /// applied; only a null program loads them.
        /// </summary>
        public PrgRsSentinelInnova(byte[] program)
        {
            Free = new byte[192];
            if (program != null)
                SetProgramming(program);
            else
            {
                Sensibilita = 50;
                Delay = 50;
                Mode = 0;
                Leds = 0;
                Flags = 0;
                // All 32 bits are set, so the default selects every bit position of Gruppi.
                Gruppi = 0xFFFFFFFF;
                StandBy = 0;
                // IR and Mems default to 2, the position of ATTIVO_SISTEMA_ACCESO in enumIR and
                // enumMEMS; Mode 0 and Leds 0 likewise match the first member of enumMode and
                // enumLeds.
                IR = 0x00000002;
                IR_Sensibilita = 50;
                Mems = 0x00000002;
                Mems_Sensibilita = 50;
                Mems_Pulse = 5;
                Mems_Integration = 5;
                RsProtocol = 0;
                Min_Distance = 1;
                Max_Distance = 18;
                Stationary_Threshold = 50;
                Min_Stationary_Distance = 1;
                Max_Stationary_Distance = 10;
            }
        }

        /// <summary>
        /// Reads 21 words from the start of prg through the shared index idx, which each Utils call
        /// advances. The assignments must therefore stay in the exact order GetBuffer writes them.
        /// The method does no length or null check of its own, so how a short block is handled is
        /// decided inside Utils.GetU32FromBuffer.
        /// </summary>
        public void SetProgramming(byte[] prg)
        {
            int idx = 0;

            // The block opens with address and baud rate, then the detection settings; inserting a
            // word anywhere shifts every word after it.
            RS_Address = Utils.GetU32FromBuffer(ref prg, ref idx);
            RS_BaudRate = Utils.GetU32FromBuffer(ref prg, ref idx);
            Sensibilita = Utils.GetU32FromBuffer(ref prg, ref idx);
            Delay = Utils.GetU32FromBuffer(ref prg, ref idx);
            Mode = Utils.GetU32FromBuffer(ref prg, ref idx);
            Leds = Utils.GetU32FromBuffer(ref prg, ref idx);
            Flags = Utils.GetU32FromBuffer(ref prg, ref idx);
            Gruppi = Utils.GetU32FromBuffer(ref prg, ref idx);
            StandBy = Utils.GetU32FromBuffer(ref prg, ref idx);
            IR = Utils.GetU32FromBuffer(ref prg, ref idx);
            IR_Sensibilita = Utils.GetU32FromBuffer(ref prg, ref idx);
            Mems = Utils.GetU32FromBuffer(ref prg, ref idx);
            Mems_Sensibilita = Utils.GetU32FromBuffer(ref prg, ref idx);
            Mems_Pulse = Utils.GetU32FromBuffer(ref prg, ref idx);
            Mems_Integration = Utils.GetU32FromBuffer(ref prg, ref idx);
            RsProtocol = Utils.GetU32FromBuffer(ref prg, ref idx);
            Min_Distance = Utils.GetU32FromBuffer(ref prg, ref idx);
            Max_Distance = Utils.GetU32FromBuffer(ref prg, ref idx);
            Stationary_Threshold = Utils.GetU32FromBuffer(ref prg, ref idx);
            Min_Stationary_Distance = Utils.GetU32FromBuffer(ref prg, ref idx);
            Max_Stationary_Distance = Utils.GetU32FromBuffer(ref prg, ref idx);
        }

        /// <summary>
        /// Writes the same 21 words, in the order SetProgramming reads them, into a freshly
        /// allocated 256-byte block; every byte after the last word stays zero.
        /// </summary>
        public byte[] GetBuffer()
        {
            byte[] buff = new byte[256];
            int idx = 0;
			
			Utils.AddU32ToBuffer(ref buff, ref idx, RS_Address);
			Utils.AddU32ToBuffer(ref buff, ref idx, RS_BaudRate);
			Utils.AddU32ToBuffer(ref buff, ref idx, Sensibilita);
			Utils.AddU32ToBuffer(ref buff, ref idx, Delay);
			Utils.AddU32ToBuffer(ref buff, ref idx, Mode);
			Utils.AddU32ToBuffer(ref buff, ref idx, Leds);
			Utils.AddU32ToBuffer(ref buff, ref idx, Flags);
			Utils.AddU32ToBuffer(ref buff, ref idx, Gruppi);
			Utils.AddU32ToBuffer(ref buff, ref idx, StandBy);
			Utils.AddU32ToBuffer(ref buff, ref idx, IR);
			Utils.AddU32ToBuffer(ref buff, ref idx, IR_Sensibilita);
			Utils.AddU32ToBuffer(ref buff, ref idx, Mems);
			Utils.AddU32ToBuffer(ref buff, ref idx, Mems_Sensibilita);
			Utils.AddU32ToBuffer(ref buff, ref idx, Mems_Pulse);
			Utils.AddU32ToBuffer(ref buff, ref idx, Mems_Integration);
			Utils.AddU32ToBuffer(ref buff, ref idx, RsProtocol);
			Utils.AddU32ToBuffer(ref buff, ref idx, Min_Distance);
			Utils.AddU32ToBuffer(ref buff, ref idx, Max_Distance);
			Utils.AddU32ToBuffer(ref buff, ref idx, Stationary_Threshold);
			Utils.AddU32ToBuffer(ref buff, ref idx, Min_Stationary_Distance);
			Utils.AddU32ToBuffer(ref buff, ref idx, Max_Stationary_Distance);

            return buff;
        }
    }

    /// <summary>
    /// Uses the same word layout as PrgRsSentinelInnova up to and including RsProtocol, which is 16
    /// words in the same order, without the distance and stationary words that follow it there.
    /// </summary>
    public class PrgRsVega
    {
        public enum enumLeds
        {
            SOLO_ALLARME = 0,
            SEMPRE_SPENTI,
            SEMPRE_ATTIVI,
            TUTTI_SPENTI
        }

        public enum enumMode
        {
            AND_STANDARD = 0,
            AND_STANDARD_CON_ANTIMASK,
            OR_TECNOLOGIE,
            ONLY_MICROONDA
        }

        public enum enumIR
        {
            SEMPRE_INATTIVO = 0,
            SEMPRE_ATTIVO,
            ATTIVO_SISTEMA_ACCESO
        }

        public enum enumMEMS
        {
            SEMPRE_INATTIVO = 0,
            SEMPRE_ATTIVO,
            ATTIVO_SISTEMA_ACCESO
        }

        /// <summary>
        /// Only the lowest four bits are named here; a Flags value parsed from a block may still
        /// carry other bits, and GetBuffer writes it back unchanged.
        /// </summary>
        public enum enumFlags
        {
            SM_SINGLE_PIR = 0x00000001,
            SM_HOT_CLIMATE = 0x00000002,
            MICROWAVE_ALWAYS_ON = 0x00000004,
            HIGH_TEMPERATURE_ALARM = 0x00000008
        }

        public uint RS_Address { get; set; }
        public uint RS_BaudRate { get; set; }
        public uint Sensibilita { get; set; }
        public uint Delay { get; set; }
        public uint Mode { get; set; }
        public uint Leds { get; set; }
        public uint Flags { get; set; }
        public uint Gruppi { get; set; }
        /// <summary>
        /// These seven settings are private and get no default, yet SetProgramming reads them and
        /// GetBuffer writes them. That keeps RsProtocol at its 16th position and carries parsed
        /// values back out; for an object built from null they go out as zero.
        /// </summary>
        uint StandBy { get; set; }
        uint IR { get; set; }
        uint IR_Sensibilita { get; set; }
        uint Mems { get; set; }
        uint Mems_Sensibilita { get; set; }
        uint Mems_Pulse { get; set; }
        uint Mems_Integration { get; set; }
        public uint RsProtocol { get; set; }
        byte[] Free { get; set; }

        /// <summary>
        /// Defaults cover only the public settings; RS_Address, RS_BaudRate and the private words
        /// stay zero when program is null.
        /// </summary>
        public PrgRsVega(byte[] program)
        {
            Free = new byte[192];
            if (program != null)
                SetProgramming(program);
            else
            {
                Sensibilita = 50;
                Delay = 50;
                Mode = 0;
                Leds = 0;
                Flags = 0;
                Gruppi = 0xFFFFFFFF;
                RsProtocol = 0;
            }
        }

        /// <summary>
        /// Reads 16 words through the shared index idx in the order GetBuffer writes them; the
        /// private words must be read too, or RsProtocol would be taken from the wrong position.
        /// </summary>
        public void SetProgramming(byte[] prg)
        {
            int idx = 0;

            RS_Address = Utils.GetU32FromBuffer(ref prg, ref idx);
            RS_BaudRate = Utils.GetU32FromBuffer(ref prg, ref idx);
            Sensibilita = Utils.GetU32FromBuffer(ref prg, ref idx);
            Delay = Utils.GetU32FromBuffer(ref prg, ref idx);
            Mode = Utils.GetU32FromBuffer(ref prg, ref idx);
            Leds = Utils.GetU32FromBuffer(ref prg, ref idx);
            Flags = Utils.GetU32FromBuffer(ref prg, ref idx);
            Gruppi = Utils.GetU32FromBuffer(ref prg, ref idx);
            StandBy = Utils.GetU32FromBuffer(ref prg, ref idx);
            IR = Utils.GetU32FromBuffer(ref prg, ref idx);
            IR_Sensibilita = Utils.GetU32FromBuffer(ref prg, ref idx);
            Mems = Utils.GetU32FromBuffer(ref prg, ref idx);
            Mems_Sensibilita = Utils.GetU32FromBuffer(ref prg, ref idx);
            Mems_Pulse = Utils.GetU32FromBuffer(ref prg, ref idx);
            Mems_Integration = Utils.GetU32FromBuffer(ref prg, ref idx);
            RsProtocol = Utils.GetU32FromBuffer(ref prg, ref idx);
        }

        /// <summary>
        /// Mirrors SetProgramming and returns a 256-byte block whose bytes after the 16th word stay
        /// zero.
        /// </summary>
        public byte[] GetBuffer()
        {
            byte[] buff = new byte[256];
            int idx = 0;

            Utils.AddU32ToBuffer(ref buff, ref idx, RS_Address);
            Utils.AddU32ToBuffer(ref buff, ref idx, RS_BaudRate);
            Utils.AddU32ToBuffer(ref buff, ref idx, Sensibilita);
            Utils.AddU32ToBuffer(ref buff, ref idx, Delay);
            Utils.AddU32ToBuffer(ref buff, ref idx, Mode);
            Utils.AddU32ToBuffer(ref buff, ref idx, Leds);
            Utils.AddU32ToBuffer(ref buff, ref idx, Flags);
            Utils.AddU32ToBuffer(ref buff, ref idx, Gruppi);
            Utils.AddU32ToBuffer(ref buff, ref idx, StandBy);
            Utils.AddU32ToBuffer(ref buff, ref idx, IR);
            Utils.AddU32ToBuffer(ref buff, ref idx, IR_Sensibilita);
            Utils.AddU32ToBuffer(ref buff, ref idx, Mems);
            Utils.AddU32ToBuffer(ref buff, ref idx, Mems_Sensibilita);
            Utils.AddU32ToBuffer(ref buff, ref idx, Mems_Pulse);
            Utils.AddU32ToBuffer(ref buff, ref idx, Mems_Integration);
            Utils.AddU32ToBuffer(ref buff, ref idx, RsProtocol);

            return buff;
        }
    }

    /// <summary>
    /// Packs the settings into a 32-byte block of one byte per field, except TempoAllarme (two
    /// bytes) and Settori (four bytes), both stored high byte first, followed by six Free bytes.
    /// Both directions catch any exception and append its message to a log file instead of
    /// throwing.
    /// </summary>
    public class PrgSirenaRs
    {
        public enum EnumTonoSirena
        {
            BITONALE,
            SALE_SCENDE,
            SALE_SALE,
            SCENDE_SCENDE,
            INTERMITTENZA_1,
            INTERMITTENZA_2,
            CONTINUO
        }

        public enum EnumProxySirena
        {
            ASSENTE,
            BASSA_SENSIBILITA,
            MEDIA_SENSIBILITA,
            ALTA_SENSIBILITA
        }

        public enum EnumTipoSirena
        {
            EVO_XP,
            DIESIS_XP
        }

        /// <summary>
        /// Bit masks for the Flags byte; the default Flags of 0x01 sets PROXY_ON_SYSTEM_ON only.
        /// </summary>
        public enum EnumFlagsSirena
        {
            PROXY_ON_SYSTEM_ON = 0x00000001,
            TAMPER_ON_SYSTEM_ON = 0x00000002,
            LOW_VOLTAGE_ALARM = 0x00000004
        }

        public enum EnumLedAusiliario
        {
            STATO_SISTEMA,
            ALLARME,
            GUASTO,
            NESSUNO
        }

        /// <summary>
        /// Address, BaudRate and LampeggioVariazioneStato get no value in the default branch, so
        /// they stay zero unless read from a block or set by the caller.
        /// </summary>
        public byte Address { get; set; }
        public byte BaudRate { get; set; }
        public UInt16 TempoAllarme { get; set; }
        public byte NumeroAllarmi { get; set; }
        public byte TonoSirena { get; set; }
        public byte CheckBatteria { get; set; }
        public byte AssenzaCentrale { get; set; }
        public byte Proxy { get; set; }
        public byte LampeggioAllarme { get; set; }
        public byte BloccoSpegnimento { get; set; }
        public byte LampeggioStato { get; set; }
        public byte LampeggioVariazioneStato { get; set; }
        public byte TonoVariazioneStato { get; set; }
        public byte LampeggioMemoria { get; set; }
        public byte TipoSirena { get; set; }
        public uint Settori { get; set; }
        public byte LedAusiliario { get; set; }
        public byte EsclusioneTamper { get; set; }
        public byte Flags { get; set; }
        public byte Options { get; set; }
        public byte FrqLampeggioStato { get; set; }
        public byte LampeggioContinuo { get; set; }
        /// <summary>
        /// GetProgramming copies exactly six bytes from Free. If the public setter replaces it with
        /// a shorter array, that copy throws, the exception is logged and the remaining bytes of
        /// the result stay zero.
        /// </summary>
        public byte[] Free { get; set; }

        public PrgSirenaRs(byte[] program = null)
        {
            // Free is allocated on both constructor paths because GetProgramming always reads it;
            // SetProgramming never fills it, so it stays six zero bytes unless replaced.
            Free = new byte[6];
            if (program != null)
            {
                SetProgramming(program);
            }
            else
            {
                // 180 goes out as bytes 0x00 0xB4 at offsets 2 and 3.
                TempoAllarme = 180;
                NumeroAllarmi = 6;
                // By enum position, TonoSirena 1 is SALE_SCENDE.
                TonoSirena = 1;
                CheckBatteria = 56;
                AssenzaCentrale = 0;
                // Proxy 2 is MEDIA_SENSIBILITA by position in EnumProxySirena.
                Proxy = 2;
                LampeggioAllarme = 60;
                BloccoSpegnimento = 0;
                LampeggioStato = 0;
                TonoVariazioneStato = 0;
                LampeggioMemoria = 0;
                // TipoSirena 0 is EVO_XP, and the following LedAusiliario 0 is STATO_SISTEMA.
                TipoSirena = 0;
                Settori = 0xFFFFFFFF;
                LedAusiliario = 0;
                EsclusioneTamper = 0;
                Flags = 0x01;
                Options = 0;
                FrqLampeggioStato = 50;
                LampeggioContinuo = 0;
            }
        }

        /// <summary>
        /// Reads the first 26 bytes of prg in block order and leaves Free untouched. Any exception,
        /// such as IndexOutOfRangeException from a block shorter than 26 bytes or
        /// NullReferenceException from a null one, is caught and appended with a timestamp to
        /// FendeLia.logs in the current working directory, and the method returns normally. Fields
        /// assigned before the failing read keep their new values and the rest keep their old ones.
        /// </summary>
        public void SetProgramming(byte[] prg)
        {
            try
            {
                int idx = 0;
                
                Address = prg[idx++];
                BaudRate = prg[idx++];
                // C# evaluates operands left to right, so the first idx++ takes the high byte:
                // 0x00 and 0xB4 at offsets 2 and 3 give (0x00 << 8) | 0xB4 = 180.
                TempoAllarme = (UInt16)((prg[idx++] << 8) | prg[idx++]);
                NumeroAllarmi = prg[idx++];
                TonoSirena = prg[idx++];
                CheckBatteria = prg[idx++];
                AssenzaCentrale = prg[idx++];
                Proxy = prg[idx++];
                LampeggioAllarme = prg[idx++];
                BloccoSpegnimento = prg[idx++];
                LampeggioStato = prg[idx++];
                LampeggioVariazioneStato = prg[idx++];
                TonoVariazioneStato = prg[idx++];
                LampeggioMemoria = prg[idx++];
                TipoSirena = prg[idx++];
                // Reads offsets 16 to 19, most significant first. The shifts run on int, so 0xFF
                // << 24 lands in the sign bit, and the cast to uint in the default unchecked
                // context turns bytes FF FF FF FF back into 0xFFFFFFFF.
                Settori = (uint)((prg[idx++] << 24) | (prg[idx++] << 16) | (prg[idx++] << 8) | prg[idx++]);
                LedAusiliario = prg[idx++];
                EsclusioneTamper = prg[idx++];
                Flags = prg[idx++];
                Options = prg[idx++];
                FrqLampeggioStato = prg[idx++];
                LampeggioContinuo = prg[idx++];
            }
            catch (Exception e1)
            {
                System.IO.File.AppendAllText("FendeLia.logs", DateTime.Now.ToString() + " - " + e1.Message);
            }
        }

        /// <summary>
        /// Builds the block in the order SetProgramming reads it and then appends the six Free
        /// bytes, so 26 field bytes plus 6 fill the 32 exactly. If an exception occurs it is logged
        /// and the partly filled buffer is still returned.
        /// </summary>
        public byte[] GetProgramming()
        {
            byte[] buff = new byte[32];

            try
            {
                int idx = 0;

                buff[idx++] = Address;
                buff[idx++] = BaudRate;
                // For 180, 180 >> 8 gives 0x00 and 180 & 255 gives 0xB4.
                buff[idx++] = (byte)(TempoAllarme >> 8);
                buff[idx++] = (byte)(TempoAllarme & 255);
                buff[idx++] = NumeroAllarmi;
                buff[idx++] = TonoSirena;
                buff[idx++] = CheckBatteria;
                buff[idx++] = AssenzaCentrale;
                buff[idx++] = Proxy;
                buff[idx++] = LampeggioAllarme;
                buff[idx++] = BloccoSpegnimento;
                buff[idx++] = LampeggioStato;
                buff[idx++] = LampeggioVariazioneStato;
                buff[idx++] = TonoVariazioneStato;
                buff[idx++] = LampeggioMemoria;
                buff[idx++] = TipoSirena;
                // Each byte cast keeps the low 8 bits of its shift, so Settori 0x12345678 becomes
                // 0x12, 0x34, 0x56, 0x78 at offsets 16 to 19.
                buff[idx++] = (byte)(Settori >> 24);
                buff[idx++] = (byte)(Settori >> 16);
                buff[idx++] = (byte)(Settori >> 8);
                buff[idx++] = (byte)(Settori & 255);
                buff[idx++] = LedAusiliario;
                buff[idx++] = EsclusioneTamper;
                buff[idx++] = Flags;
                buff[idx++] = Options;
                buff[idx++] = FrqLampeggioStato;
                buff[idx++] = LampeggioContinuo;
                // Fills offsets 26 to 31 from Free[0] to Free[5].
                for (int i = 0; i < 6; i++)
                    buff[idx++] = Free[i];
            }
            catch (Exception e1)
            {
                System.IO.File.AppendAllText("FendeLia.logs", DateTime.Now.ToString() + " - " + e1.Message);
            }

            return buff;
        }
    }

    /// <summary>
    /// Packs the settings into a fixed 1024-byte block with every multi-byte value stored low byte
    /// first. Both methods use hard-coded counts to index arrays that the constructor allocates at
    /// those exact lengths. Replacing an array through its public setter with a shorter one makes
    /// them throw.
    /// </summary>
    public class PrgStarlight
    {
        /// <summary>
        /// Values run from 0 to 50, plus ICONA_MAPPE and ICONA_PULIZIA at 240 and 241, so every
        /// member fits in one byte of Icons.
        /// </summary>
        public enum enumIconeStarlight
        {
            NESSUNA_ICONA = 0,  // Nessuna Icona 
            ICONA_AIUTO,   // Help
            ICONA_ILLUMINAZIONE,    // Luci
            ICONA_IRRIGAZIONE,  // Irrigatore
            ICONA_MEMO, // Memoria
            ICONA_OROLOGIO,
            ICONA_RISCALDAMENTO,
            ICONA_SETUP,
            ICONA_TIMER,
            ICONA_TACITAZIONE,
            ICONA_SBLOCCO,
            ICONA_RETURN,
            ICONA_ACQUA,
            ICONA_ALLARME,
            ICONA_FUOCO,
            ICONA_GAS,
            ICONA_MEDICO,
            ICONA_PISTOLA,
            ICONA_DIURNO_1,
            ICONA_DIURNO_2,
            ICONA_DIURNO_3,
            ICONA_NOTTURNO_1,
            ICONA_NOTTURNO_2,
            ICONA_NOTTURNO_3,
            ICONA_ESCLUSIONE,
            ICONA_BLOCCO,
            ICONA_GSM,
            ICONA_ONOFF,
            ICONA_TENDE_TAPPARELLE,
            ICONA_MISURA_POTENZA,
            ICONA_CAMPANELLO,
            ICONA_UMIDITA_RELATIVA,
            ICONA_SCENARIO_GENERICO,
            ICONA_SCENARIO_1,
            ICONA_SCENARIO_2,
            ICONA_SCENARIO_3,
            ICONA_SCENARIO_4,
            ICONA_SCENARIO_5,
            ICONA_SCENARIO_6,
            ICONA_SCENARIO_7,
            ICONA_SCENARIO_8,
            ICONA_SCENARIO_9,
            ICONA_SCENARIO_10,
            ICONA_SCENARIO_11,
            ICONA_SCENARIO_12,
            ICONA_SCENARIO_13,
            ICONA_SCENARIO_14,
            ICONA_SCENARIO_15,
            ICONA_SCENARIO_16,
            ICONA_SNAPSHOT,
            ICONA_UTENTE,
            ICONA_MAPPE=240,    // Mappe
            ICONA_PULIZIA = 241,
        }

        /// <summary>
        /// Single-bit masks for bits 0 to 26 of Flags, with bit 2 unnamed. The enum is declared as
        /// int, so cast a mask to uint before combining it with Flags.
        /// </summary>
        public enum enumStarlightFlags : int
        {
            LUMINOSITA_CONTINUA = 1 << 0,
            LEDS_MODO_NOTTE = 1 << 1,
            KEY_SOUND = 1 << 3, // Tasti sensibili
            TIMED_BLOCK = 1 << 4,   // Blocco temporizzato
            SCREEN_SAVERS = 1 << 5,
            CHIME = 1 << 6, // Attiva campanello
            ALARM_SOUND = 1 << 7,   // Attiva Sirene
            SOUND_EFFECTS = 1 << 8, // Effetti sonori
            ALARM_VOICE = 1 << 9, // Tipo Segnalazione Conversazionale Allarmi
            CONTROL_VOICE = 1 << 10,   // Tipo segnalazione Conversazionale Anomalie / Esclusioni
            ANOMALIES_VOICE = 1 << 11,
            SYSTEM_STATE_VOICE = 1 << 12,   // Tipo segnalazione conversazione stato sistema
            MEMORY_VOICE = 1 << 13, // Tipo segnalazione conversazione memoria di allarme / anomalia
            DELAYS_CHIME_VOICE = 1 << 14,   // Tipo segnalazione conversazione Temporizzazioni - Chime
            LEVEL_1_VOICE = 1 << 15,   // 0: tono annuncio, 1:voce addetto 
            LEVEL_2_VOICE = 1 << 16,   // 0: tono annuncio, 1:voce addetto 
            CLOCK_ON_SCREEN = 1 << 17,  // Mostra orologio nella schermata principale
            REMOVE_SERVICE_ICON = 1 << 18,  // Nasconde icone servizio
            USE_COLOR_PALETTE = 1 << 19,   // Abilita palette colore personalizzata
            TAMPER_EXCLUSION = 1 << 20,  // mostra esclusione manuale tamper
            UNTIMED_ICON_SCREEN = 1 << 21,  // Temporizzazione escluzione schermata iniziale icone servizio
            DARK_MODE = 1 << 22,    // Abilita modelità display notturna con pulsanti spenti
            FAST_ON_KEY = 1 << 23,  // Abilina attivazione veloce exit con inserimento totale
            FAST_PARZ_KEY = 1 << 24, // Abilita attivazione veloce exit con inserimento parziale
            KEYBOARD_ON_ENTRY_DELAY = 1 << 25,  // Visualizza tastiera in entrata
            CONTROL_REQUEST = 1 << 26,  // Richiedi codice di controllo
        }

        public enum enumDrivenOutputType
        {
            NONE = 0,
            OUT_LMP,
            OUT_DOOR,
            OUT_GATE,
            OUT_ENGINE,
            OUT_PUSHBUTTON
        }

        public byte Address { get; set; }
        public byte BaudRate { get; set; }
        public byte AudioVolume { get; set; }
        public byte ThAddress { get; set; }
        public byte AddDegrees { get; set; }
        public byte SubDegrees { get; set; }
        public UInt16 Code { get; set; }
        public uint Flags { get; set; }
        public uint Sectors { get; set; }
        public byte[] Icons { get; set; }
        public uint[] DaySectors { get; set; }
        public uint[] NightSectors { get; set; }
        public byte[] DaySectorsNames { get; set; }
        public byte[] NightSectorsNames { get; set; }
        public byte SirenAlarm { get; set; }
        public byte FireAlarm { get; set; }
        public byte GasAlarm { get; set; }
        public byte WaterAlarm { get; set; }
        public byte MedicalAlarm { get; set; }
        public byte RobbeyAlarm { get; set; }
        public UInt16 CalibrateX { get; set; }
        public UInt16 CalibrateY { get; set; }
        public UInt16 InternalFlags { get; set; }
        public byte Language { get; set; }
        public byte protocol { get; set; }
        public byte dummy { get; set; }
        public uint Colorpalette { get; set; }
        public byte[] AccessString { get; set; }
        public uint[] DrivenOutputs { get; set; }
        /// <summary>
        /// Holds 16 bytes for each of the 22 outputs, serialized row by row, so output i's name
        /// occupies 16 consecutive bytes.
        /// </summary>
        public byte[,] OutputsNames { get; set; }
        public byte[] OutputsTypes { get; set; }
        public byte[] Free { get; set; }

        /// <summary>
        /// Arrays are allocated before SetProgramming runs because it writes into them rather than
        /// creating them.
        /// </summary>
        public PrgStarlight(byte[] program = null)
        {
            Icons = new byte[32];
            DaySectors = new uint[3];
            NightSectors = new uint[3];
            DaySectorsNames = new byte[192];
            NightSectorsNames = new byte[192];
            AccessString = new byte[48];
            DrivenOutputs = new uint[22];
            OutputsNames = new byte[22, 16];
            OutputsTypes = new byte[22];
            // Field bytes add up to 986, so these 38 bytes complete the 1024-byte block.
            Free = new byte[38];
            if (program != null)
            {
                SetProgramming(program);
            }
            else
            {
                Address = 0;
                BaudRate = 5;
                AudioVolume = 1;
                ThAddress = 0;
                AddDegrees = 0;
                SubDegrees = 0;
                Code = 1234;
                // 0x89 is binary 1000 1001: bits 0, 3 and 7, which are LUMINOSITA_CONTINUA,
                // KEY_SOUND and ALARM_SOUND.
                Flags = 0x89;
                Sectors = 0xFFFFFFFF;
                // Only six icon slots are set; the other 26 stay 0, which is NESSUNA_ICONA. Every
                // array and unlisted field, such as the alarms, calibration and Colorpalette, also
                // stays zero.
                Icons[0] = (byte)enumIconeStarlight.ICONA_DIURNO_1;
                Icons[1] = (byte)enumIconeStarlight.ICONA_NOTTURNO_1;
                Icons[2] = (byte)enumIconeStarlight.ICONA_ESCLUSIONE;
                Icons[3] = (byte)enumIconeStarlight.ICONA_MEMO;
                Icons[4] = (byte)enumIconeStarlight.ICONA_SETUP;
                Icons[5] = (byte)enumIconeStarlight.ICONA_GSM;
            }
        }

        /// <summary>
        /// Consumes exactly 1024 bytes from offset 0, in the order GetProgramming writes them. It
        /// has no try/catch, so a null or short block throws to the caller. The fields before the
        /// failing offset will already have been overwritten.
        /// </summary>
        public void SetProgramming(byte[] prg)
        {
            int idx = 0;

            Address = prg[idx++];
            BaudRate = prg[idx++];
            AudioVolume = prg[idx++];
            ThAddress = prg[idx++];
            AddDegrees = prg[idx++];
            SubDegrees = prg[idx++];
            // Low byte first: bytes D2 04 at offsets 6 and 7 give 0xD2 | (0x04 << 8) = 1234.
            Code = (UInt16)((prg[idx++]) | (prg[idx++] << 8));

            // Flags sits at offsets 8 to 11 and Sectors at 12 to 15; as with every four-byte read
            // here, the final uint cast restores the bit that << 24 shifts into the int sign
            // position.
            Flags = (uint)((prg[idx++]) | (prg[idx++] << 8) | (prg[idx++] << 16) | (prg[idx++] << 24));
            Sectors = (uint)((prg[idx++]) | (prg[idx++] << 8) | (prg[idx++] << 16) | (prg[idx++] << 24));
            // Icons occupy 16 to 47, DaySectors 48 to 59, NightSectors 60 to 71, and the two name
            // tables 72 to 263 and 264 to 455.
            for (int i = 0; i < 32; i++)
                Icons[i] = prg[idx++];
            for (int i = 0; i < 3; i++)
                DaySectors[i] = (uint)((prg[idx++]) | (prg[idx++] << 8) | (prg[idx++] << 16) | (prg[idx++] << 24));
            for (int i = 0; i < 3; i++)
                NightSectors[i] = (uint)((prg[idx++]) | (prg[idx++] << 8) | (prg[idx++] << 16) | (prg[idx++] << 24));
            for (int i = 0; i < 192; i++)
                DaySectorsNames[i] = prg[idx++];
            for (int i = 0; i < 192; i++)
                NightSectorsNames[i] = prg[idx++];

            // The six alarm bytes occupy 456 to 461, followed by CalibrateX, CalibrateY and
            // InternalFlags at 462 to 467, then Language at 468 and protocol at 469.
            SirenAlarm = prg[idx++];
            FireAlarm = prg[idx++];
            GasAlarm = prg[idx++];
            WaterAlarm = prg[idx++];
            MedicalAlarm = prg[idx++];
            RobbeyAlarm = prg[idx++];
            CalibrateX = (UInt16)(prg[idx++] | (prg[idx++] << 8));
            CalibrateY = (UInt16)(prg[idx++] | (prg[idx++] << 8));
            InternalFlags = (UInt16)(prg[idx++] | (prg[idx++] << 8));
            Language = prg[idx++];
            protocol = prg[idx++];
            // Offsets 470 and 471 are read only to advance idx and their values are dropped;
            // GetProgramming writes zeros there, so these two bytes do not survive a read and
            // write cycle.
            byte test1, test2;
            test1 = prg[idx++];
            test2 = prg[idx++];
            
            // Colorpalette occupies 472 to 475 and AccessString 476 to 523.
            Colorpalette = (uint)(prg[idx++] | (prg[idx++] << 8) | (prg[idx++] << 16) | (prg[idx++] <<24));
            for (int i = 0; i < 48; i++)
                AccessString[i] = prg[idx++];

            // DrivenOutputs occupy 524 to 611 (22 × 4), OutputsNames 612 to 963 (22 × 16) and
            // OutputsTypes 964 to 985.
            for (int i = 0; i < 22; i++)
                DrivenOutputs[i] = (uint)((prg[idx++]) | (prg[idx++] << 8) | (prg[idx++] << 16) | (prg[idx++] << 24));

            for (int i = 0; i < 22; i++)
            {
                for (int z = 0; z < 16; z++)
                    OutputsNames[i, z] = prg[idx++];
            }

            for (int i = 0; i < 22; i++)
                OutputsTypes[i] = prg[idx++];

            // Free takes the last 38 bytes, 986 to 1023, so idx ends at exactly 1024.
            for (int i = 0; i < 38; i++)
                Free[i] = prg[idx++];
        }

        /// <summary>
        /// Writes the same layout into a fresh 1024-byte block that the fields fill completely.
        /// Unlike PrgSirenaRs.GetProgramming it has no try/catch, so an array shorter than its
        /// constructor length throws to the caller.
        /// </summary>
        public byte[] GetProgramming()
        {
            byte[] buff = new byte[1024];
            int idx = 0;

            buff[idx++] = Address;
            buff[idx++] = BaudRate;
            buff[idx++] = AudioVolume;
            buff[idx++] = ThAddress;
            buff[idx++] = AddDegrees;
            buff[idx++] = SubDegrees;
            // Low byte first: Code 1234 = 0x04D2 is written as D2 then 04.
            buff[idx++] = (byte)(Code & 0xFF);
            buff[idx++] = (byte)(Code >> 8);
            buff[idx++] = (byte)(Flags & 0xFF);
            buff[idx++] = (byte)(Flags >> 8);
            buff[idx++] = (byte)(Flags >> 16);
            buff[idx++] = (byte)(Flags >> 24);

            buff[idx++] = (byte)(Sectors & 0xFF);
            buff[idx++] = (byte)(Sectors >> 8);
            buff[idx++] = (byte)(Sectors >> 16);
            buff[idx++] = (byte)(Sectors >> 24);

            for (int i = 0; i < 32; i++)
                buff[idx++] = Icons[i];

            for (int i = 0; i < 3; i++)
            {
                buff[idx++] = (byte)(DaySectors[i] & 0xFF);
                buff[idx++] = (byte)(DaySectors[i] >> 8);
                buff[idx++] = (byte)(DaySectors[i] >> 16);
                buff[idx++] = (byte)(DaySectors[i] >> 24);
            }

            for (int i = 0; i < 3; i++)
            {
                buff[idx++] = (byte)(NightSectors[i] & 0xFF);
                buff[idx++] = (byte)(NightSectors[i] >> 8);
                buff[idx++] = (byte)(NightSectors[i] >> 16);
                buff[idx++] = (byte)(NightSectors[i] >> 24);
            }

            for (int i = 0; i < 192; i++)
                buff[idx++] = DaySectorsNames[i];
            for (int i = 0; i < 192; i++)
                buff[idx++] = NightSectorsNames[i];

            buff[idx++] = SirenAlarm;
            buff[idx++] = FireAlarm;
            buff[idx++] = GasAlarm;
            buff[idx++] = WaterAlarm;
            buff[idx++] = MedicalAlarm;
            buff[idx++] = RobbeyAlarm;
            buff[idx++] = (byte)(CalibrateX & 0xFF);
            buff[idx++] = (byte)(CalibrateX >> 8);
            buff[idx++] = (byte)(CalibrateY & 0xFF);
            buff[idx++] = (byte)(CalibrateY >> 8);
            buff[idx++] = (byte)(InternalFlags & 0xFF);
            buff[idx++] = (byte)(InternalFlags >> 8);
            buff[idx++] = (byte)(Language);
            buff[idx++] = (byte)(protocol);
            // Zeros fill offsets 470 and 471, the two bytes SetProgramming skips.
            buff[idx++] = 0;
            buff[idx++] = 0;
            buff[idx++] = (byte)(Colorpalette & 0xFF);
            buff[idx++] = (byte)(Colorpalette >> 8);
            buff[idx++] = (byte)(Colorpalette >> 16);
            buff[idx++] = (byte)(Colorpalette >> 24);
            for (int i = 0; i < 48; i++)
                buff[idx++] = AccessString[i];

            for (int i = 0; i < 22; i++)
            {
                buff[idx++] = (byte)(DrivenOutputs[i] & 0xFF);
                buff[idx++] = (byte)(DrivenOutputs[i] >> 8);
                buff[idx++] = (byte)(DrivenOutputs[i] >> 16);
                buff[idx++] = (byte)(DrivenOutputs[i] >> 24);
            }

            // Goes row by row, all 16 bytes of output 0 and then output 1, matching the nested
            // loop in SetProgramming.
            for (int i = 0; i < 22; i++)
            {
                for (int z = 0; z < 16; z++)
                    buff[idx++] = OutputsNames[i, z];
            }

            for (int i = 0; i < 22; i++)
                buff[idx++] = OutputsTypes[i];

            for (int i = 0; i < 38; i++)
                buff[idx++] = Free[i];

            // idx is 1024 here. Adding a field means shrinking Free by the same number of bytes in
            // both methods, or the write overruns the buffer and throws.
            return buff;
        }
    }
}
