/*
 * Holds one device's programming settings and converts them to and from a little-endian byte
 * block. The constructor either fills in defaults or parses a supplied block through
 * SetProgramming. GetProgramming builds the block back from the properties in the same field
 * order, so both methods must change together. IsLan selects a 32-byte layout instead of the
 * 48-byte full layout. The LAN layout has no 10-byte header of addresses and Routers, and no
 * trailing WlinkProtocol.
 */
namespace FendeLia
{
    //Classe per i dati di programmazione
    public class PrgWlinkGemini
    {
        //Indirizzo del sistema
        public ushort IdSistema { get; set; }
        //Indirizzo della periferica
        public ushort IdPeriferica { get; set; }
        //Centrale Wireless 
        public byte[] Routers { get; set; }

        //Sensibilità [%]
        public byte Sensibilita { get; set; }
        //Persistenza [sec]
        public byte Persistenza { get; set; }
        //Supervisione [min]
        public byte Supervisione { get; set; }
        //Informazioni batteria: segnale per ricariche inferiori al 5% (valori>10% aboliscono il messaggio)
        public byte RisparmioBatteria { get; set; }
        //Altri campi
        public enum EnumFlags
        {
            /// <summary>
            /// Bit values for the ushort Flags. A test needs a cast, for example (Flags &amp;
            /// (ushort)EnumFlags.ANTIMASK) != 0.
            /// </summary>
            SOLO_STANDALONE_MODE = 0x0001,
            LEDS_IN_ALARM = 0x0002,
            BATTERY_LED_FLASH = 0x0004,
            TAMPER_INACTIVE = 0x0008,
            FULL_INHIBIT_ON_DEACTIVATION = 0x0010,
            MW_INHIBIT_ON_DEACTIVATION = 0x0020,
            BATTERY_SAVING_AUTORESTART = 0x0040,
            LEDS_RADIO = 0x0080,
            ANTIMASK = 0x0100,
            ANTIMASK_SYSTEM_ON = 0x0200,
            NO_BATCHECK_LOW_TEMP = 0x0400,
            HOT_CLIMATE_MODE = 0x0800,
        };
        public ushort Flags { get; set; }
        //Campo: gruppi di appartenenza
        public uint Gruppi { get; set; }
        //Altri dati
        public byte[] Free { get; set; }

        //protocollo di comunicazione Wlink
        public ushort WlinkProtocol { get; set; }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="prg">programming data</param>
        public PrgWlinkGemini(byte[] prg = null)
        {
            // Both arrays exist before SetProgramming runs, because it writes into them by index
            // and never allocates. In the full layout, 20 field bytes, 26 Free bytes and 2
            // protocol bytes make 48.
            Routers = new byte[6];
            Free = new byte[26];

            // The constructor always parses the full layout, so a non-null array shorter than 48
            // bytes throws IndexOutOfRangeException. A LAN block has to go through
            // SetProgramming(prg, true) on an existing instance.
            if (prg != null) SetProgramming(prg, false);
            else
            {
                // Defaults are written low byte first: 6795 becomes 0x8B, 0x1A and 512 becomes
                // 0x00, 0x02. Free stays zero from its allocation.
                IdSistema = 6795;
                IdPeriferica = 512;
                Routers[0] = 0;
                Routers[1] = 0;
                Routers[2] = 0;
                Routers[3] = 0;
                Routers[4] = 0;
                Routers[5] = 0;
                Sensibilita = 80;
                Persistenza = 20;
                Supervisione = 30;
                RisparmioBatteria = 5;
                Flags = 0;
                Gruppi = 0x0000;
                WlinkProtocol = 0;
            }
        }

        /// <summary>
        /// legge i dati di progammazione dalla periferica
        /// </summary>
        /// <param name="prg"></param>
        /// <param name="IsLan"></param>
        public void SetProgramming(byte[] prg, bool IsLan = false)
        {
            // pos walks the block in wire order and every read advances it, so the statement order
            // below is the layout.
            int pos = 0;
            if (!IsLan)
            {
                // C# evaluates operands left to right, so the first byte read is the low byte. For
                // example, 0x8B then 0x1A gives 0x1A8B = 6795.
                IdSistema = (ushort)(prg[pos++] | (prg[pos++] << 8));
                IdPeriferica = (ushort)(prg[pos++] | (prg[pos++] << 8));
                Routers[0] = prg[pos++];
                Routers[1] = prg[pos++];
                Routers[2] = prg[pos++];
                Routers[3] = prg[pos++];
                Routers[4] = prg[pos++];
                Routers[5] = prg[pos++];
            }

            // These four bytes sit at offsets 10 to 13 in the full layout and 0 to 3 in the LAN
            // layout.
            Sensibilita = prg[pos++];
            Persistenza = prg[pos++];
            Supervisione = prg[pos++];
            RisparmioBatteria = prg[pos++];
            Flags = (ushort)(prg[pos++] | (prg[pos++] << 8));
            // A top byte of 0x80 or more makes the int shift negative, but the unchecked cast to
            // uint keeps the same 32 bits.
            Gruppi = (uint)(prg[pos++] | (prg[pos++] << 8) | (prg[pos++] << 16) | (prg[pos++] << 24));
            int num = Free.Length;
            // In LAN mode Free takes whatever remains of 32 bytes. pos is 10 here, so 22 bytes
            // fill Free[0..21] and Free[22..25] keep their old values. Full mode copies all 26,
            // offsets 20 to 45.
            if (IsLan) num = 32 - pos;
            for (int i = 0; i < num; i++) Free[i] = prg[pos++];
            if (!IsLan)
            {
                // Offsets 46 and 47 exist only in the full layout.
                WlinkProtocol = (ushort)(prg[pos++] | (prg[pos++] << 8));
            }

        }

        //Restituisce dati di programmazione
        public byte[] GetProgramming(bool IsLan = false)
        {
            int pos = 0;
            // Starts as the 32-byte LAN block and is swapped for 48 bytes in full mode; the writes
            // below end exactly at either length.
            byte[] prg = new byte[32];
            if (!IsLan)
            {
                prg = new byte[48];
                prg[pos++] = (byte)(IdSistema & 255);
                prg[pos++] = (byte)(IdSistema >> 8);
                prg[pos++] = (byte)(IdPeriferica & 255);
                prg[pos++] = (byte)(IdPeriferica >> 8);
                prg[pos++] = Routers[0];
                prg[pos++] = Routers[1];
                prg[pos++] = Routers[2];
                prg[pos++] = Routers[3];
                prg[pos++] = Routers[4];
                prg[pos++] = Routers[5];
            }

            prg[pos++] = Sensibilita;
            prg[pos++] = Persistenza;
            prg[pos++] = Supervisione;
            prg[pos++] = RisparmioBatteria;
            prg[pos++] = (byte)(Flags & 0xff);
            prg[pos++] = (byte)(Flags >> 8);

            prg[pos++] = (byte)(Gruppi & 0xff);
            prg[pos++] = (byte)((Gruppi & 0xff00) >> 8);
            prg[pos++] = (byte)((Gruppi & 0xff0000) >> 16);
            prg[pos++] = (byte)((Gruppi & 0xff000000) >> 24);

            int num = Free.Length;
            // In LAN mode only Free[0..21] are written, ending at byte 32, so the other four Free
            // bytes are not sent.
            if (IsLan) num = 32 - pos;
            for (int i = 0; i < num; i++) prg[pos++] = Free[i];
            if (!IsLan)
            {
                //protocollo
                prg[pos++] = (byte)(WlinkProtocol & 0xff);
                prg[pos++] = (byte)(WlinkProtocol >> 8);
            }

            return prg;
        }
    }
}
