/*
 * Holds one device's programming settings (active axes, sensitivity, persistence, battery,
 * supervision, flags and groups) and converts them to and from a little-endian byte block. The
 * constructor fills in defaults or parses a full block through SetProgramming. GetProgramming
 * writes the same fields in the same order. The data takes 24 bytes in the full layout and 14 in
 * the LAN layout, which drops the 10-byte address and Routers header. The returned arrays are 48
 * and 32 bytes long, and the rest is left zero.
 */
namespace FendeLia
{
    //Classe per i dati di programmazione
    public class PrgWlinkSense
    {
        //Indirizzo del sistema
        public ushort IdSistema { get; set; }
        //Indirizzo della periferica
        public ushort IdPeriferica { get; set; }
        //Centrale Wireless 
        public byte[] Routers { get; set; }

        //Quali assi sono attivi
        public ushort Axes { get; set; }
        // sensibilità accelerativa [%]
        public byte Sensibilita { get; set; }
        // persistenza[sec]
        public byte persistenza { get; set; }
        // infomazioni batteria: soglia segnale batteria scarica (<10% genera il segnale) 
        public byte RisparmioBatteria { get; set; }
        // Supervisione [min]
        public byte Supervisione { get; set; }

        /// <summary>
        /// Flags, EnumFlags:
        /// standalone: 1
        /// tamper attivo: 2
        /// inibisce tutto a sistema spento: 4
        /// lampeggia led per batt. scarica: 8
        /// lampeggia led per jamming radio: 16
        /// ingresso magnetico attivo: 32
        /// antimask attivo: 64
        /// accettazione temperature sotto i 5 gradi
        /// </summary>
        public enum EnumFlagsSense
        {
            /// <summary>
            /// AXES_X, AXES_Y and AXES_Z hold the bit values 1, 2 and 4 for Axes. The next three
            /// members reuse the same values as bits of Flags, so a test must use the member meant
            /// for its field.
            /// </summary>
            AXES_X = 0x00000001,
            AXES_Y = 0x00000002,
            AXES_Z = 0x00000004,
            SOLO_STANDALONE_MODE = 0x00000001,
            TAMPER_ACTIVE = 0x00000002,
            FULL_INHIBIT_SYSTEM_OFF = 0x00000004,
            BATTERY_LED_FLASH = 0x00000008,
            RADIO_LED_FLASH = 0x00000010,
            MAGNETICO_ON = 0x00000020,
            ANTIMASK_ON = 0x00000040,
            NO_BATCHECK_LOW_TEMP = 0x00000080
        }
        public uint Flags { get; set; }

        //Campo: gruppi di appartenenza
        public uint Gruppi { get; set; }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="prg"></param>
        public PrgWlinkSense(byte[] prg = null)
        {
            Routers = new byte[6];
            // Parses the full layout, so a non-null array needs at least 24 bytes; the last index
            // read is 23.
            if (prg != null) SetProgramming(prg, false);
            else
            {
                IdSistema = 6795;
                IdPeriferica = 512;
                Routers[0] = 0;
                Routers[1] = 0;
                Routers[2] = 0;
                Routers[3] = 0;
                Routers[4] = 0;
                Routers[5] = 0;
                // Axes = 2 has AXES_Y's value and Flags = 2 has TAMPER_ACTIVE's value. Gruppi =
                // 255 sets only its low eight bits.
                Axes = 2;
                Sensibilita = 50;
                persistenza = 50;
                RisparmioBatteria = 5;
                Supervisione = 30;
                Flags = 2;
                Gruppi = 255;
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
            if (!IsLan)
            {
                IdSistema = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
                IdPeriferica = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
                Routers[0] = prg[pos++];
                Routers[1] = prg[pos++];
                Routers[2] = prg[pos++];
                Routers[3] = prg[pos++];
                Routers[4] = prg[pos++];
                Routers[5] = prg[pos++];
            }

            // Axes takes two bytes, low byte first, at full offsets 10 to 11 or LAN offsets 0 to
            // 1. C# reads the operands left to right, so the first byte is the low one.
            Axes = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
            Sensibilita = prg[pos++];
            persistenza = prg[pos++];
            RisparmioBatteria = prg[pos++];
            Supervisione = prg[pos++];
            // Flags sits at full offsets 16 to 19 and Gruppi at 20 to 23, each low byte first. The
            // unchecked uint cast keeps a top byte of 0x80 or more intact.
            Flags = (uint)((prg[pos++] << 0) | (prg[pos++] << 8) | (prg[pos++] << 16) | (prg[pos++] << 24));
            Gruppi = (uint)((prg[pos++] << 0) | (prg[pos++] << 8) | (prg[pos++] << 16) | (prg[pos++] << 24));
        }

        //Restituisce dati di programmazione
        public byte[] GetProgramming(bool IsLan = false)
        {
            int pos = 0;
            // Only 14 (LAN) or 24 (full) bytes are written; the rest of the 32- or 48-byte array
            // stays zero from allocation.
            byte[] prg = new byte[32];
            if (!IsLan)
            {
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

            // The write order must match SetProgramming byte for byte, or a round trip would shift
            // every later field.
            prg[pos++] = (byte)((Axes >> 0) & 255);
            prg[pos++] = (byte)((Axes >> 8) & 255);
            prg[pos++] = Sensibilita;
            prg[pos++] = persistenza;
            prg[pos++] = (byte)RisparmioBatteria;
            prg[pos++] = (byte)Supervisione;
            prg[pos++] = (byte)((Flags >> 0) & 255);
            prg[pos++] = (byte)((Flags >> 8) & 255);
            prg[pos++] = (byte)((Flags >> 16) & 255);
            prg[pos++] = (byte)((Flags >> 24) & 255);
            prg[pos++] = (byte)((Gruppi >> 0) & 255);
            prg[pos++] = (byte)((Gruppi >> 8) & 255);
            prg[pos++] = (byte)((Gruppi >> 16) & 255);
            prg[pos++] = (byte)((Gruppi >> 24) & 255);

            return prg;
        }
    }
}
