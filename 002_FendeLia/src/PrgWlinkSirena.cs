/*
 * Holds the programming settings of a radio siren and copies them to and from a byte block in a
 * fixed order, with multi-byte values low byte first. The constructor fills in defaults or passes
 * a given array to SetProgramming in radio layout, and GetProgramming writes the same fields back.
 * Radio layout uses 22 bytes of a 48-byte array: ten addressing bytes, six single-byte settings,
 * Flags and Gruppi. LAN layout drops the addressing bytes and uses 12 bytes of a 32-byte array.
 */
using System;

namespace FendeLia
{
    public class PrgWlinkSirena
    {
        //Programmazione base
        public ushort IdSistema { get; set; }
        public ushort IdPeriferica { get; set; }
        public byte[] Routers { get; set; }

        //Programmazione
        public byte TonoSirena { get; set; }

        public byte AlarmTimeLimit { get; set; }
        public byte AlarmNumberLimit { get; set; }
        public byte Supervisione { get; set; }
        public byte VolumeAllarme { get; set; }
        public byte VolumeSegnalazioni { get; set; }

        /// <summary>
        /// Two bytes, low byte first. Its bits are named by EnumFlags.
        /// </summary>
        public ushort Flags { get; set; }

        /// <summary>
        /// Four bytes, least significant first. It is the last field in both layouts.
        /// </summary>
        public uint Gruppi { get; set; }

        /// <summary>
        /// Plain sequential values 0 to 4, not flags. Nothing in this class converts between this
        /// enum and a byte.
        /// </summary>
        public enum EnumBeepSound
        {
            WAV_SIREN1 = 0x0,            
            WAV_SIREN2 = 0x1,            
            WAV_SIREN3 = 0x2,
            WAV_DOUBLE_TONE = 0x3,
            WAV_DOUBLE_TONE_REVERSE = 0x4
        }

        /// <summary>
        /// All eight members fit in the low byte of Flags, so setting only these leaves the second
        /// Flags byte at zero.
        /// </summary>
        [Flags]
        public enum EnumFlags
        {
            SOLO_STANDALONE_MODE            = 0x0001,
            ALARM_MEMORY_FLASH              = 0x0002,
            SYSTEM_STATE_VARIATION_FLASH    = 0x0004,
            ALARM_MEMORY_SOUND              = 0x0008,
            ALARM_STATE_VARIATION_SOUND     = 0x0010,
            TAMPER_INACTIVE                 = 0x0020,
            ACTIVATION_LED_SIGNAL           = 0x0040,
            NO_BATCHECK_LOW_TEMP            = 0x0080,
        }

        //****************************************************************
        public PrgWlinkSirena(byte[] prg = null)
        {
            // Allocated before SetProgramming, which writes into it by index.
            Routers = new byte[6];

            // A given array must hold at least the 22 bytes of radio layout. Bytes beyond those
            // are ignored.
            if (prg != null)
                SetProgramming(prg);
            else
            {
                IdSistema = 6795;
                IdPeriferica = 0x200;
                Routers[0] = 0x00;
                Routers[1] = 0x00;
                Routers[2] = 0x00;
                Routers[3] = 0x00;
                Routers[4] = 0x00;
                Routers[5] = 0x00;

                TonoSirena = 0;
                AlarmTimeLimit = 5;

                AlarmNumberLimit = 6;
                Supervisione = 60;
                VolumeAllarme = 3;
                VolumeSegnalazioni = 1;

                Flags = 0;

                Gruppi = 0x00000000;
            }
        }

        //****************************************************************
        public void SetProgramming(byte[] prg, bool IsLan = false)
        {
            int a = 0;
            // In LAN layout TonoSirena is prg[0], and the addressing properties are left
            // unchanged.
            if (!IsLan)
            {
                IdSistema = (ushort)(prg[a++] + (prg[a++] << 8));
                IdPeriferica = (ushort)(prg[a++] + (prg[a++] << 8));
                Routers[0] = prg[a++];
                Routers[1] = prg[a++];
                Routers[2] = prg[a++];
                Routers[3] = prg[a++];
                Routers[4] = prg[a++];
                Routers[5] = prg[a++];

            }

            TonoSirena = prg[a++];
            AlarmTimeLimit = prg[a++];
            AlarmNumberLimit = prg[a++];
            Supervisione = prg[a++];
            VolumeAllarme = prg[a++];
            VolumeSegnalazioni = prg[a++];

            // Flags sits at offsets 16 and 17 in radio layout (6 and 7 over LAN), and Gruppi at 18
            // to 21 (8 to 11 over LAN).
            Flags = (ushort)(prg[a++] + (prg[a++] << 8));
            Gruppi = (uint)(prg[a++] | (prg[a++] << 8) | (prg[a++] << 16) | (prg[a++] << 24));
        }

        //****************************************************************
        public byte[] GetProgramming(bool IsLan = false)
        {
            int a = 0;
            // The array is 32 bytes for LAN and 48 for radio, even though only 12 or 22 bytes are
            // written; the rest stays zero.
            byte[] prg = new byte[32];
            if (!IsLan)
            {
                prg = new byte[48];

                prg[a++] = (byte)(IdSistema & 0xff);
                prg[a++] = (byte)(IdSistema >> 8);
                prg[a++] = (byte)(IdPeriferica & 0xff);
                prg[a++] = (byte)(IdPeriferica >> 8);
                prg[a++] = (byte)Routers[0];
                prg[a++] = (byte)Routers[1];
                prg[a++] = (byte)Routers[2];
                prg[a++] = (byte)Routers[3];
                prg[a++] = (byte)Routers[4];
                prg[a++] = (byte)Routers[5];
            }


            prg[a++] = TonoSirena;
            prg[a++] = AlarmTimeLimit;
            prg[a++] = AlarmNumberLimit;
            prg[a++] = Supervisione;
            prg[a++] = VolumeAllarme;
            prg[a++] = VolumeSegnalazioni;
            // Low byte, then high byte, in the order SetProgramming reads them.
            prg[a++] = (byte)(Flags & 0xff);
            prg[a++] = (byte)(Flags >> 8);
            prg[a++] = (byte)(Gruppi & 0xff);
            prg[a++] = (byte)(Gruppi >> 8);
            prg[a++] = (byte)(Gruppi >> 16);
            prg[a++] = (byte)(Gruppi >> 24);
            // No protocol word or padding area is written for this device.
            return prg;
        }
    }
}
