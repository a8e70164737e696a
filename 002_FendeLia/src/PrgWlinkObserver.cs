/*
 * Holds one device's programming settings, including MEMS and snapshot bytes, and converts them to
 * and from a little-endian byte block. The constructor fills in defaults or parses a supplied full
 * block through SetProgramming. GetProgramming writes the same fields in the same order, so both
 * methods must change together. IsLan selects a 32-byte layout instead of the 48-byte full layout.
 * The LAN layout drops the 10-byte address and Routers header and the trailing Protocol, and sends
 * only part of Free.
 */
namespace FendeLia
{
    //Classe per i dati di programmazione
    public class PrgWlinkObserver
    {
        //Indirizzo del sistema
        public ushort IdSistema { get; set; }
        //Indirizzo della periferica
        public ushort IdPeriferica { get; set; }
        //Centrale Wireless 
        public byte[] Routers { get; set; }

        // sensibilita PIR [%]
        public byte Sensibilita { get; set; }
        // sensibilita MW [%]
        public byte Sensibilita_mw { get; set; }
        //Supervisione [min]
        public byte Supervisione { get; set; }
        //Informazioni batteria: segnale per ricariche inferiori al 5% (valori>10% aboliscono il messaggio)
        public byte RisparmioBatteria { get; set; }
        //Altri campi
        public enum EnumFlags
        {
            /// <summary>
            /// Bit values for the ushort Flags. MEMS_ACTIVE and MEMS_SYSTEM_ON have the same values
            /// as SOLO_STANDALONE_MODE and LEDS_IN_ALARM, so a bit test must use the member meant
            /// for the field it tests. The default Mems_Flags of 1 has MEMS_ACTIVE's value.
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
            IR_LIGHTER_EXCLUSION = 0x0800,
            MEMS_ACTIVE = 0x0001,
            MEMS_SYSTEM_ON = 0x0002,
        };
        public ushort Flags { get; set; }
        //campo: gruppi di appartenenza
        public uint Gruppi { get; set; }

        //parametri MEMS
        public byte Mems_Flags { get; set; }
        public byte Mems_Sensibilita { get; set; }
        public byte Mems_Impulsi { get; set; }
        public byte Mems_Integrazione { get; set; }
        public byte Mems_RisparmioBatteria { get; set; }

        //snapshot
        public byte Snapshot { get; set; }
        public byte SnapDelay { get; set; }
        public byte SnapShutterTime { get; set; }
        public byte ExitSnapshotGuardTime { get; set; }
        public byte EntrySnapshotGuardTime { get; set; }
        //Altri dati
        public byte[] Free { get; set; }

        //protocollo di comunicazione Wlink
        public ushort Protocol { get; set; }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="prg">programming data</param>
        public PrgWlinkObserver(byte[] prg = null)
        {
            Routers = new byte[6];
            // Sized for the full layout: 30 field bytes, 16 Free bytes and 2 Protocol bytes make
            // 48.
            Free = new byte[16];

            // Always parses the full layout, so a non-null array needs at least 48 bytes,
            // otherwise indexing throws IndexOutOfRangeException.
            if (prg != null) SetProgramming(prg, false);
            else
            {
                // Protocol keeps its default of 0, and Free stays zero from its allocation.
                IdSistema = 6795;
                IdPeriferica = 512;
                Routers[0] = 0;
                Routers[1] = 0;
                Routers[2] = 0;
                Routers[3] = 0;
                Routers[4] = 0;
                Routers[5] = 0;
                Sensibilita = 50;
                Sensibilita_mw = 50;
                Supervisione = 30;
                RisparmioBatteria = 5;
                Flags = 0;
                Gruppi = 0x0000;
                Mems_Flags = 1;
                Mems_Sensibilita = 50;
                Mems_Impulsi = 3;
                Mems_Integrazione = 2;
                Mems_RisparmioBatteria = 0;
                Snapshot = 0;
                SnapDelay = 10;
                SnapShutterTime = 3;
                ExitSnapshotGuardTime = 0;
                EntrySnapshotGuardTime = 0;
            }
        }

        /// <summary>
        /// legge i dati di progammazione dalla periferica
        /// </summary>
        /// <param name="prg"></param>
        /// <param name="IsLan"></param>
        public void SetProgramming(byte[] prg, bool IsLan = false)
        {
            int pos = 0;
            // num is the Free byte count. In LAN mode it is 12, because 20 field bytes plus 12
            // make 32. In full mode it is Free.Length, 16, because 30 plus 16 plus 2 Protocol
            // bytes make 48. In LAN mode Free[12..15] keep their previous values.
            int num = 12;
            if (!IsLan)
            {
                num = Free.Length;
                // Low byte first, since C# evaluates the two prg[pos++] reads left to right.
                IdSistema = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
                IdPeriferica = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
                Routers[0] = prg[pos++];
                Routers[1] = prg[pos++];
                Routers[2] = prg[pos++];
                Routers[3] = prg[pos++];
                Routers[4] = prg[pos++];
                Routers[5] = prg[pos++];
            }
            // This layout has no persistence byte. The two sensitivities, supervision and battery
            // fill full offsets 10 to 13, followed by Flags at 14 to 15 and Gruppi at 16 to 19.
            Sensibilita = prg[pos++];
            Sensibilita_mw = prg[pos++];
            Supervisione = prg[pos++];
            RisparmioBatteria = prg[pos++];
            Flags = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
            Gruppi = (uint)((prg[pos++] << 0) | (prg[pos++] << 8) | (prg[pos++] << 16) | (prg[pos++] << 24));
            // Full offsets 20 to 29 hold five MEMS bytes, then five snapshot bytes.
            Mems_Flags = prg[pos++];
            Mems_Sensibilita = prg[pos++];
            Mems_Impulsi = prg[pos++];
            Mems_Integrazione = prg[pos++];
            Mems_RisparmioBatteria = prg[pos++];
            Snapshot = prg[pos++];
            SnapDelay = prg[pos++];
            SnapShutterTime = prg[pos++];
            ExitSnapshotGuardTime = prg[pos++];
            EntrySnapshotGuardTime = prg[pos++];
            for (int i = 0; i < num; i++) Free[i] = prg[pos++];
            if (!IsLan)
            {
                // Offsets 46 and 47 exist only in the full layout.
                Protocol = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
            }

        }

        //Restituisce dati di programmazione
        public byte[] GetProgramming(bool IsLan = false)
        {
            int pos = 0;
            // Swapped for a 48-byte array in full mode; in either mode the writes end exactly at
            // the array's length.
            byte[] prg = new byte[32];
            int num = 12;
            if (!IsLan)
            {
                num = Free.Length;
                prg = new byte[48];
                prg[pos++] = (byte)((IdSistema >> 0) & 255);
                prg[pos++] = (byte)((IdSistema >> 8) & 255);
                prg[pos++] = (byte)((IdPeriferica >> 0) & 255);
                prg[pos++] = (byte)((IdPeriferica >> 8) & 255);
                prg[pos++] = Routers[0];
                prg[pos++] = Routers[1];
                prg[pos++] = Routers[2];
                prg[pos++] = Routers[3];
                prg[pos++] = Routers[4];
                prg[pos++] = Routers[5];
            }
            prg[pos++] = Sensibilita;
            prg[pos++] = Sensibilita_mw;
            prg[pos++] = Supervisione;
            prg[pos++] = RisparmioBatteria;
            prg[pos++] = (byte)((Flags >> 0) & 255);
            prg[pos++] = (byte)((Flags >> 8) & 255);
            prg[pos++] = (byte)((Gruppi >> 0) & 255);
            prg[pos++] = (byte)((Gruppi >> 8) & 255);
            prg[pos++] = (byte)((Gruppi >> 16) & 255);
            prg[pos++] = (byte)((Gruppi >> 24) & 255);
            prg[pos++] = Mems_Flags;
            prg[pos++] = Mems_Sensibilita;
            prg[pos++] = Mems_Impulsi;
            prg[pos++] = Mems_Integrazione;
            prg[pos++] = Mems_RisparmioBatteria;
            prg[pos++] = Snapshot;
            prg[pos++] = SnapDelay;
            prg[pos++] = SnapShutterTime;
            prg[pos++] = ExitSnapshotGuardTime;
            prg[pos++] = EntrySnapshotGuardTime;
            // In LAN mode only Free[0..11] are sent.
            for (int i = 0; i < num; i++) prg[pos++] = Free[i];

            if (!IsLan)
            {
                //protocollo
                prg[pos++] = (byte)((Protocol >> 0) & 255);
                prg[pos++] = (byte)((Protocol >> 8) & 255);
            }

            return prg;
        }
    }
}
