/*
 * Holds one device's configuration as properties and converts it to and from a byte buffer. The
 * constructor either loads a buffer or sets default values. SetProgramming and GetProgramming walk
 * the same fields in the same order, with multi-byte values stored low byte first. The full layout
 * is 48 bytes: system and device ids, six router bytes, the settings, 11 free bytes and a trailing
 * protocol word. The LAN layout is 32 bytes: it drops the ids, routers and protocol word and keeps
 * only 7 free bytes.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace FendeLia;

public class PrgWlinkVega
{
    // Definizioni flag di configurazione
    // Utilizzati in fase di lettura/scrittura della configurazione
    // Per evitare problemi nel caso in cui cambi l'ordine dei
    // campi all'interno della memoria utilizza masche di bit
    public enum EnumFlags
    {
        /// <summary>
        /// The sixteen bits from 0x0001 to 0x8000 exactly fill the ushort Flags property.
        /// </summary>
        SOLO_STANDALONE_MODE = 0x0001,
        LEDS_IN_ALARM = 0x0002,
        BATTERY_LED_FLASH = 0x0004,
        TAMPER_INACTIVE = 0x0008,
        FULL_INHIBIT_ON_DEACTIVATION = 0x0010,
        MW_INHIBIT_ON_DEACTIVATION = 0x0020,
        PIR_DOUBLE_PULSE = 0x0040,
        BATTERY_SAVING_AUTORESTART = 0x0080,
        LEDS_RADIO = 0x0100,
        ANTIMASK = 0x0200,
        ANTIMASK_SYSTEM_ON = 0x0400,
        FAST_WALKING = 0x0800,
        FAST_WALKING_C1_OPEN = 0x1000,
        FAST_WALIKING_C2_OPEN = 0x2000,
        PIR_ALARM_MODE = 0x4000,
        FAST_WALKING_PIR_MODE = 0x8000,
        /** Flags per configurazione 2 **/
        C1_ACTIVE = 0x01,
        /// <summary>
        /// From C1_ACTIVE on, the values restart at 0x01. These members therefore equal earlier
        /// ones as numbers (C1_ACTIVE == SOLO_STANDALONE_MODE), and a switch or ToString cannot
        /// tell them apart.
        /// </summary>
        C2_ACTIVE = 0x02,
        MEMS_ACTIVE = 0x04,
        MEMS_ANTIRIMOZIONE = 0x01,
        MEMS_SYSTEM_ON = 0x02,
        NO_BATCHECK_LOW_TEMP = 0x1
    }

    public ushort IdSistema { get; set; }
    public ushort IdPeriferica { get; set; }
    /// <summary>
    /// Both methods index Routers[0..5] directly, so a replacement array must hold at least 6
    /// bytes.
    /// </summary>
    public byte[] Routers { get; set; } = new byte[6];
    public byte SensibilitaIr { get; set; }
    public byte SensibilitaMw { get; set; }
    public byte Supervisione { get; set; } // time in seconds
    public byte RisparmioBatteria { get; set; } // in minutes
    /// <summary>
    /// Holds EnumFlags bits combined with OR. For example, PIR_DOUBLE_PULSE | LEDS_RADIO is 0x0140.
    /// </summary>
    public ushort Flags { get; set; }
    public uint Gruppi { get; set; }
    public byte FlagsVari { get; set; }
    public byte C1Flags { get; set; }
    public byte C1Impusli { get; set; }
    public byte C1Integrazione { get; set; }
    public byte C2Flags { get; set; }
    public byte C2Impulsi { get; set; }
    public byte C2Integrazione { get; set; }
    public byte MemsFlags { get; set; }
    public byte MemsSensibilita { get; set; }
    public byte MemsImpulsi { get; set; }
    public byte MemsIntegrazione { get; set; }
    public byte C1Batteria { get; set; }
    public byte C2Batteria { get; set; }
    public byte MemsBatteria { get; set; }
    public byte Persistenza { get; set; }
    /// <summary>
    /// In the full layout all 11 bytes are read and written; in the LAN layout only the first 7
    /// are.
    /// </summary>
    public byte[] Free { get; set; } = new byte[11];
    public ushort WlinkProtocol { get; set; }  // Specifica il protocollo di comunicazione per le periferiche autoidentificanti


    // Contruttore: se passato un buffer lo utilizzo per impostare la programmazione dell'oggetto, altrimenti uso valori di default
    public PrgWlinkVega(byte[]? prg = null)
    {
        // SetProgramming is called with IsLan false here, so the buffer must be in the full
        // 48-byte layout or indexing throws.
        if (prg != null)
        {
            SetProgramming(prg);
        }
        else
        {
            // Written low byte first, 6795 (0x1A8B) becomes bytes 0x8B, 0x1A, and 512 becomes
            // 0x00, 0x02.
            IdSistema = 6795;
            IdPeriferica = 512;
            Routers[0] = 0x00;
            Routers[1] = 0x00;
            Routers[2] = 0x00;
            Routers[3] = 0x00;
            Routers[4] = 0x00;
            Routers[5] = 0x00;
            SensibilitaIr = 50;
            SensibilitaMw = 50;
            Supervisione = 30;
            RisparmioBatteria = 5;
            Flags = 0;
            Gruppi = 0xff;
            FlagsVari = 0;
            C1Flags = 0;
            C1Impusli = 0;
            C1Integrazione = 0;
            C1Batteria = 0;
            C2Flags = 0;
            C2Impulsi = 0;
            C2Integrazione = 0;
            C2Batteria = 0;
            MemsFlags = 0;
            MemsSensibilita = 50;
            MemsImpulsi = 3;
            MemsIntegrazione = 2;
            MemsBatteria = 0;
            Persistenza = 50;
            WlinkProtocol = 0;
        }
    }

    /// <param name="prg">Buffer di configurazione</param>
    /// <param name="IsLan">True - interfaccia di comunicazione lan/GSMU - False - Bridge WLink</param>
    public void SetProgramming(byte[] prg, bool IsLan = false)
    {
        int pos = 0;
        // In LAN mode, Free[7..10] keep whatever they held before the call.
        int nFree = IsLan ? 7 : 11;
        if (!IsLan)
        {
            // Each word is rebuilt low byte first. For example, bytes 0x8B, 0x1A give 0x1A8B,
            // which is 6795.
            IdSistema = (ushort)((prg[pos++]) | (prg[pos++] << 8));
            IdPeriferica = (ushort)((prg[pos++]) | (prg[pos++] << 8));
            Routers[0] = prg[pos++];
            Routers[1] = prg[pos++];
            Routers[2] = prg[pos++];
            Routers[3] = prg[pos++];
            Routers[4] = prg[pos++];
            Routers[5] = prg[pos++];
        }
        // The LAN layout starts here at offset 0; the full layout reaches this point at offset 10.
        SensibilitaIr = prg[pos++];
        SensibilitaMw = prg[pos++];
        Supervisione = prg[pos++];
        RisparmioBatteria = prg[pos++];
        Flags = (ushort)((prg[pos++]) | (prg[pos++] << 8));
        // Four bytes, lowest first. The default 0xff arrives as ff 00 00 00.
        Gruppi = (uint)((prg[pos++]) | (prg[pos++] << 8) | (prg[pos++] << 16));
        Gruppi |= (uint)((prg[pos++]) << 24);
        FlagsVari = prg[pos++];
        C1Flags = prg[pos++];
        C1Impusli = prg[pos++];
        C1Integrazione = prg[pos++];
        C2Flags = prg[pos++];
        C2Impulsi = prg[pos++];
        C2Integrazione = prg[pos++];
        MemsFlags = prg[pos++];
        MemsSensibilita = prg[pos++];
        MemsImpulsi = prg[pos++];
        MemsIntegrazione = prg[pos++];
        C1Batteria = prg[pos++];
        C2Batteria = prg[pos++];
        MemsBatteria = prg[pos++];
        Persistenza = prg[pos++];
        // In LAN mode the ids, routers and protocol word are never read, so they keep their
        // previous values.
        for (int i = 0; i < nFree; i++)
            Free[i] = prg[pos++];
        if (!IsLan)
        {
            // Offsets 46–47, so the full layout needs at least 48 input bytes.
            WlinkProtocol = (ushort)((prg[pos++]) | (prg[pos++] << 8));
        }
    }

    /// <param name="IsLan">True - interfaccia di comunicazione lan/GSMU - False - Bridge WLink</param>
    public byte[] GetProgramming(bool IsLan = false)
    {
        int pos = 0;
        // 32 exactly fits the LAN layout: 4 settings bytes, 2 flag bytes, 4 group bytes, 15 single
        // bytes and 7 free bytes.
        byte[] ret = new byte[32];  // Mi riservo 32 byte di buono
        var nFree = 7;

        if (!IsLan)
        {
            nFree = 11;
            // 48 exactly fits the full layout: the 10-byte header, the 32 LAN-sized bytes with 4
            // extra free bytes, and the 2-byte protocol word.
            ret = new byte[48];
            ret[pos++] = (byte)(IdSistema & 0xff);
            ret[pos++] = (byte)(IdSistema >> 8);
            ret[pos++] = (byte)(IdPeriferica & 0xff);
            ret[pos++] = (byte)(IdPeriferica >> 8);
            ret[pos++] = Routers[0];
            ret[pos++] = Routers[1];
            ret[pos++] = Routers[2];
            ret[pos++] = Routers[3];
            ret[pos++] = Routers[4];
            ret[pos++] = Routers[5];
        }
        ret[pos++] = SensibilitaIr;
        ret[pos++] = SensibilitaMw;
        ret[pos++] = Supervisione;
        ret[pos++] = RisparmioBatteria;
        // Flags 0x0140 is written as 0x40, then 0x01.
        ret[pos++] = (byte)(Flags & 0xff);
        ret[pos++] = (byte)(Flags >> 8);
        ret[pos++] = (byte)(Gruppi & 0xff);
        ret[pos++] = (byte)((Gruppi >> 8) & 0xff);
        ret[pos++] = (byte)((Gruppi >> 16) & 0xff);
        ret[pos++] = (byte)((Gruppi >> 24) & 0xff);
        ret[pos++] = FlagsVari;
        ret[pos++] = C1Flags;
        ret[pos++] = C1Impusli;
        ret[pos++] = C1Integrazione;
        ret[pos++] = C2Flags;
        ret[pos++] = C2Impulsi;
        ret[pos++] = C2Integrazione;
        ret[pos++] = MemsFlags;
        ret[pos++] = MemsSensibilita;
        ret[pos++] = MemsImpulsi;
        ret[pos++] = MemsIntegrazione;
        ret[pos++] = C1Batteria;
        ret[pos++] = C2Batteria;
        ret[pos++] = MemsBatteria;
        ret[pos++] = Persistenza;
        // Only as many Free bytes are written as SetProgramming reads for the same IsLan value, so
        // the two methods round-trip.
        for (int i = 0; i < nFree; i++)
            ret[pos++] = Free[i];
        if (!IsLan)
        {
            ret[pos++] = (byte)(WlinkProtocol & 0xff);
            ret[pos++] = (byte)((WlinkProtocol >> 8) & 0xff);
        }
        return ret;
    }
}
