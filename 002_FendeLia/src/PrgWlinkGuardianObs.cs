/*
 * Holds one device's programming settings, including MEMS, snapshot and alarm pulse bytes, and
 * converts them to and from a little-endian byte block. The constructor fills in defaults or
 * parses a supplied full block through SetProgramming. GetProgramming writes the same fields in
 * the same order, so a field added or moved must change both methods alike. IsLan selects a
 * 32-byte layout instead of the 48-byte full layout. The LAN layout drops the 10-byte address and
 * Routers header and the trailing Protocol, and carries a shorter Free tail.
 */
namespace FendeLia
{
    //Classe per i dati di programmazione
    public class PrgWlinkGuardianObs
    {
        //Indirizzo del sistema
        public ushort IdSistema { get; set; }
        //Indirizzo della periferica
        public ushort IdPeriferica { get; set; }
        //Centrale Wireless 
        public byte[] Routers { get; set; }

        // sensibilita' PIR [%]
        public byte Sensibilita { get; set; }
        // sensibilita' MW [%]
        public byte Sensibilita_mw { get; set; }
        //Persistenza [sec]
        public byte Persistenza { get; set; }
        //Supervisione [min]
        public byte Supervisione { get; set; }
        //Informazioni batteria: segnale per ricariche inferiori al 5% (valori>10% aboliscono il messaggio)
        public byte RisparmioBatteria { get; set; }
        //dummy
        public byte Dummy { get; set; }
        //gruppi di appartenenza
        public uint Gruppi { get; set; }

        /// <summary>
        /// Bit values for the ushort Flags. MEMS_ACTIVE and MEMS_SYSTEM_ON have the same values as
        /// SOLO_STANDALONE_MODE and LEDS_IN_ALARM. A bit test therefore has to use the member meant
        /// for the field being tested; the default Mems_Flags of 1 has MEMS_ACTIVE's value.
        /// </summary>
        public enum EnumFlags
        {
            SOLO_STANDALONE_MODE = 0x0001,
            LEDS_IN_ALARM = 0x0002,
            BATTERY_LED_FLASH = 0x0004,
            TAMPER_INACTIVE = 0x0008,
            FULL_INHIBIT_ON_DEACTIVATION = 0x0010,
            MW_INHIBIT_ON_DEACTIVATION = 0x0020,
            SINGLE_PIR = 0x0040,
            BATTERY_SAVING_AUTORESTART = 0x0080,
            LEDS_RADIO = 0x0100,
            ANTIMASK = 0x0200,
            ANTIMASK_SYSTEM_ON = 0x0400,
            IR_LIGHTER_EXCLUSION = 0x0800,
            NO_BATCHECK_LOW_TEMP = 0x1000,
            MEMS_ACTIVE = 0x0001,
            MEMS_SYSTEM_ON = 0x0002,
        };
        public ushort Flags { get; set; }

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

        public byte AlarmPulseCounter { get; set; }
        public byte AlarmPulseIntegrator { get; set; }   
        
        //Altri dati
        public byte[] Free { get; set; }

        //protocollo di comunicazione Wlink
        public ushort Protocol { get; set; }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="prg">programming data</param>
        public PrgWlinkGuardianObs(byte[] prg = null)
        {
            Routers = new byte[6];
            // Sized for the full layout: 34 field bytes, 12 Free bytes and 2 Protocol bytes make
            // 48.
            Free = new byte[12];

            // Always parses the full layout, so a non-null array needs at least 48 bytes,
            // otherwise indexing throws IndexOutOfRangeException.
            if (prg != null) SetProgramming(prg, false);
            else
            {
                // Dummy and Protocol keep their default of 0 here, and Free stays zero from its
                // allocation.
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
                Persistenza = 80;
                Supervisione = 30;
                RisparmioBatteria = 5;
                Gruppi = 0x0000;
                Flags = 0;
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
                AlarmPulseCounter = 0;
                AlarmPulseIntegrator = 5;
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
            // num is the Free byte count. In LAN mode it is 8, because 24 field bytes plus 8 make
            // 32. In full mode it is 12, because 34 plus 12 plus 2 Protocol bytes make 48. In LAN
            // mode Free[8..11] keep their previous values.
            int num = 8;
            if (!IsLan)
            {
                num = 12;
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

            Sensibilita = prg[pos++];
            Sensibilita_mw = prg[pos++];
            Persistenza = prg[pos++];
            Supervisione = prg[pos++];
            RisparmioBatteria = prg[pos++];
            // Offset 15 (full) or 5 (LAN). It is read and written back as is, so the fields after
            // it keep their offsets.
            Dummy = prg[pos++];
            // Here Gruppi comes before Flags: full offsets 16 to 19, then 20 to 21. The unchecked
            // uint cast keeps a top byte of 0x80 or more intact.
            Gruppi = (uint)((prg[pos++] << 0) | (prg[pos++] << 8) | (prg[pos++] << 16) | (prg[pos++] << 24));
            Flags = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
            // Full offsets 22 to 33 hold five MEMS bytes, five snapshot bytes and the two alarm
            // pulse bytes, one byte each.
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
            AlarmPulseCounter = prg[pos++];
            AlarmPulseIntegrator = prg[pos++];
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
            int num = 8;
            if (!IsLan)
            {
                num = 12;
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
            prg[pos++] = Persistenza;
            prg[pos++] = Supervisione;
            prg[pos++] = RisparmioBatteria;
            prg[pos++] = Dummy;
            prg[pos++] = (byte)((Gruppi >> 0) & 255);
            prg[pos++] = (byte)((Gruppi >> 8) & 255);
            prg[pos++] = (byte)((Gruppi >> 16) & 255);
            prg[pos++] = (byte)((Gruppi >> 24) & 255);
            prg[pos++] = (byte)((Flags >> 0) & 255);
            prg[pos++] = (byte)((Flags >> 8) & 255);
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
            prg[pos++] = AlarmPulseCounter;
            prg[pos++] = AlarmPulseIntegrator;
            // Writes Free[0..num-1], so in LAN mode Free[8..11] are not sent.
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
