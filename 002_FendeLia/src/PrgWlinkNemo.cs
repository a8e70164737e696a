/*
 * Holds one device's programming settings (persistence, battery, supervision, flags and groups)
 * and converts them to and from a little-endian byte block. The constructor fills in defaults or
 * parses a full block through SetProgramming. GetProgramming writes the same fields in the same
 * order. The data takes 24 bytes in the full layout and 14 in the LAN layout, which drops the
 * 10-byte address and Routers header. The returned arrays are 48 and 32 bytes long, and the rest
 * is left zero.
 */
namespace FendeLia
{
    //Classe per i dati di programmazione
    public class PrgWlinkNemo
    {
        //Indirizzo del sistema
        public ushort IdSistema { get; set; }
        //Indirizzo della periferica
        public ushort IdPeriferica { get; set; }
        //Centrale Wireless 
        public byte[] Routers { get; set; }

        // Persistenza [sec]
        public byte persistenza { get; set; }
        // infomazioni batteria: soglia segnale batteria scarica (<10% genera il segnale) 
        public byte RisparmioBatteria { get; set; }
        // Supervisione [min]
        public byte Supervisione { get; set; }

        /// <summary>
        /// Flags, EnumFlags:
        /// standalone: 1
        /// lampeggia led per jamming radio: 2
        /// </summary>
        public enum EnumFlagsNemo
        {
            /// <summary>
            /// Bit values for the 32-bit Flags. The default Flags of 2 has RADIO_LED_FLASH's value.
            /// </summary>
            SOLO_STANDALONE_MODE = 0x00000001,
            RADIO_LED_FLASH = 0x00000002,
        }
        public uint Flags { get; set; }

        //appartenenza a gruppi
        public uint Gruppi { get; set; }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="prg"></param>
        public PrgWlinkNemo(byte[] prg = null)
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
                persistenza = 50;
                RisparmioBatteria = 5;
                Supervisione = 30;
                Flags = 2;
                // 255 sets the low eight bits of Gruppi and leaves the upper 24 clear.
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

            persistenza = prg[pos++];
            RisparmioBatteria = prg[pos++];
            Supervisione = prg[pos++];
            // Offsets 13 to 15 (full) or 3 to 5 (LAN) are read only to advance pos; their values
            // are not stored. GetProgramming writes zeros there, so Flags always starts at offset
            // 16 (full) or 6 (LAN).
            byte x = prg[pos++];
            byte y = prg[pos++];
            byte z = prg[pos++];
            // Flags takes four bytes, low byte first; for example 02 00 00 00 gives 2. The
            // unchecked uint cast keeps a top byte of 0x80 or more.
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

            prg[pos++] = (byte)persistenza;
            prg[pos++] = (byte)RisparmioBatteria;
            prg[pos++] = (byte)Supervisione;
            prg[pos++] = (byte)0;
            prg[pos++] = (byte)0;
            prg[pos++] = (byte)0;//offsets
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
