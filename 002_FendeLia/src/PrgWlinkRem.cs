namespace FendeLia
{
    //Classe per i dati di programmazione
    public class PrgWlinkRem
    {
        //Indirizzo del sistema
        public ushort IdSistema { get; set; }
        //Indirizzo della periferica
        public ushort IdPeriferica { get; set; }
        //Centrale Wireless 
        public byte[] Routers { get; set; }

        //onoff in secondi
        public ushort[] OutputTime { get; set; }
        //Programmi scena
        public ushort[] Preset { get; set; }
        //Altri campi

        public enum EnumFlags
        {
            LIGHTING_MODE = 0x0001,
            INPUT1_SECURITY = 0x0002,
            INPUT2_SECURITY = 0x0004,
            ANTISCHIACCIAMENTO = 0x0008,
            SOLO_STANDALONE_MODE = 0x0010,
            INPUT1_UP_DOWN = 0x0020,
            INPUT1_ZEROTIME_MODE = 0x0040,
            INPUT2_ZEROTIME_MODE = 0x0080,
            INPUT1_PALETTE = 0x0100,
            INPUT2_PALETTE = 0x0200
        };
        public ushort Flags { get; set; }
        //Altri dati: livello dimmerazione minimo
        public byte RotateTime { get; set; }
        //Altri dati
        public byte[] Free1 { get; set; }
        //Altri dati: tempi di base solo per modello REM-DIM/5
        public byte[] Free2 { get; set; }
        //protocollo di comunicazione Wlink
        public ushort WlinkProtocol { get; set; }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="prg"></param>
        public PrgWlinkRem(byte[] prg = null)
        {
            // OutputTime and Preset are fixed at 8 and 4 entries because the loops below use
            // literal counts, not the array lengths.
            Routers = new byte[6];
            OutputTime = new ushort[8];
            Preset = new ushort[4];
            Free1 = new byte[5];
            Free2 = new byte[4];
            // The constructor always parses the full layout, so the array must hold 48 bytes.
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
                // Each output time defaults to 100, serialised as 0x64, 0x00.
                for (int i = 0; i < 8; i++) OutputTime[i] = 100;
                for (int i = 0; i < 4; i++) Preset[i] = 0;
                Flags = 0;
                RotateTime = 0;
            }
        }

        /// <summary>
        /// legge i dati di programmazione
        /// </summary>
        /// <param name="prg"></param>
        /// <param name="IsLan"></param>
        public void SetProgramming(byte[] prg, bool IsLan = false)
        {
            // Full layout: 10 header bytes, 16 OutputTime bytes, 8 Preset bytes, 2 Flags bytes,
            // 1 RotateTime byte, Free1, Free2 and WlinkProtocol, 48 in all. LAN: 27 bytes.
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
            // Each OutputTime is a 16-bit little-endian value. For example, bytes 0x2C, 0x01 give
            // 300.
            for (int i = 0; i < 8; i++) OutputTime[i] = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
            // The four presets follow the eight output times, starting at offset 26 in the full
            // layout or 16 in LAN.
            for (int i = 0; i < 4; i++) Preset[i] = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
            Flags = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
            RotateTime = prg[pos++];
            if (!IsLan)
            {
                for (int i = 0; i < Free1.Length; i++) Free1[i] = prg[pos++];
                for (int i = 0; i < Free2.Length; i++) Free2[i] = prg[pos++];
                WlinkProtocol = (ushort)((prg[pos++] << 0) | (prg[pos++] << 8));
            }
        }

        //Restituisce dati di programmazione
        public byte[] GetProgramming(bool IsLan = false)
        {
            int pos = 0;
            // Bytes after offset 27 (LAN) stay zero as allocated.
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
            for (int i = 0; i < 8; i++)
            {
                prg[pos++] = (byte)((OutputTime[i] >> 0) & 255);
                prg[pos++] = (byte)((OutputTime[i] >> 8) & 255);
            }
            for (int i = 0; i < 4; i++)
            {
                prg[pos++] = (byte)((Preset[i] >> 0) & 255);
                prg[pos++] = (byte)((Preset[i] >> 8) & 255);
            }
            prg[pos++] = (byte)((Flags >> 0) & 255);
            prg[pos++] = (byte)((Flags >> 8) & 255);
            prg[pos++] = RotateTime;
            if (!IsLan)
            {
                for (int i = 0; i < Free1.Length; i++) prg[pos++] = Free1[i];
                for (int i = 0; i < Free2.Length; i++) prg[pos++] = Free2[i];
                prg[pos++] = (byte)((WlinkProtocol >> 0) & 255);
                prg[pos++] = (byte)((WlinkProtocol >> 8) & 255);
            }

            return prg;
        }
    }
}
