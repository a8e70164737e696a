/*
 * Holds the programming settings of another radio device and copies them to and from a byte block
 * in a fixed field order, with multi-byte values low byte first. The constructor fills in defaults
 * or passes a given array to SetProgramming in radio layout, and GetProgramming writes the same
 * fields back in the same order. Radio layout uses 25 bytes of a 48-byte array: ten addressing
 * bytes, then fifteen bytes of settings, with the tail left at zero. With IsLan the addressing
 * bytes are dropped, and the fifteen setting bytes start at index 0 of a 32-byte array.
 */
using System;

namespace FendeLia
{
    public class PrgWlinkSensoreInterno
    {
        //Programmazione base
        public ushort IdSistema { get; set; }
        public ushort IdPeriferica { get; set; }
        public byte[] Routers { get; set; }

        //Programmazione
        public byte Sensibilita { get; set; }

        public byte Sensibilita_mw { get; set; }
        public byte Supervisione { get; set; }
        public byte RisparmioBatteria { get; set; }

        /// <summary>
        /// Two bytes on the wire, low byte first. Its bits are named by EnumFlags.
        /// </summary>
        public ushort Flags { get; set; }

        /// <summary>
        /// The bit positions differ from those in PrgWlinkSensoreEsterno; for example,
        /// PIR_DOUBLE_PULSE is 0x0040 here. Twelve members use bits 0x0001 to 0x0800, and the three
        /// MEMS_ members reuse 0x1, 0x2 and 0x4.
        /// </summary>
        [Flags]
        public enum EnumFlags
        {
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
            HIGH_TEMPERATURE_ALARM = 0x0800,
            MEMS_ACTIVE = 0x001,
            MEMS_ANTIRIMOZIONE = 0x002,
            MEMS_SYSTEM_ON = 0x0004,
        }

        public uint Gruppi { get; set; }

        public byte Mems_Flags { get; set; }
        public byte Mems_Sensibilita { get; set; }
        public byte Mems_Impulsi { get; set; }
        public byte Mems_Integrazione { get; set; }
        public byte Mems_RisparmioBatteria { get; set; }

        //****************************************************************
        public PrgWlinkSensoreInterno(byte[] prg = null)
        {
            // Allocated before SetProgramming, because that method fills it by index.
            Routers = new byte[6];

            // Any non-null array is parsed in radio layout and needs at least 25 bytes. Bytes
            // beyond those are ignored.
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


                Sensibilita = 50;
                Sensibilita_mw = 50;
                Supervisione = 30;
                RisparmioBatteria = 5;

                Flags = 0;

                Gruppi = 0x00000000;

                Mems_Flags = 0x01;
                Mems_Sensibilita = 50;
                Mems_Impulsi = 3;
                Mems_Integrazione = 2;
                Mems_RisparmioBatteria = 0;
            }
        }

        //****************************************************************
        public void SetProgramming(byte[] prg, bool IsLan = false)
        {
            int a = 0;
            // Over LAN the first byte of prg is Sensibilita, and IdSistema, IdPeriferica and
            // Routers keep their current values.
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

            Sensibilita = prg[a++];
            Sensibilita_mw = prg[a++];
            Supervisione = prg[a++];
            RisparmioBatteria = prg[a++];
            // Two bytes, low byte first: 0x10 and 0x00 give 0x0010.
            Flags = (ushort)(prg[a++] + (prg[a++] << 8));
            Gruppi = (uint)(prg[a++] | (prg[a++] << 8) | (prg[a++] << 16) | (prg[a++] << 24));
            Mems_Flags = prg[a++];
            Mems_Sensibilita = prg[a++];
            Mems_Impulsi = prg[a++];
            Mems_Integrazione = prg[a++];
            // Reading stops at offset 24 in radio layout or 14 over LAN. Later input bytes are not
            // stored, so GetProgramming returns zeros in their place.
            Mems_RisparmioBatteria = prg[a++];
        }

        //****************************************************************
        public byte[] GetProgramming(bool IsLan = false)
        {
            int a = 0;
            // Radio output is 48 bytes and LAN output is 32, although only 25 and 15 of them are
            // written.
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

            prg[a++] = Sensibilita;
            prg[a++] = Sensibilita_mw;
            prg[a++] = Supervisione;
            prg[a++] = RisparmioBatteria;
            // Low byte then high byte, matching the order SetProgramming reads them.
            prg[a++] = (byte)(Flags & 0xff);
            prg[a++] = (byte)(Flags >> 8);
            prg[a++] = (byte)(Gruppi & 0xff);
            prg[a++] = (byte)(Gruppi >> 8);
            prg[a++] = (byte)(Gruppi >> 16);
            prg[a++] = (byte)(Gruppi >> 24);
            prg[a++] = Mems_Flags;
            prg[a++] = Mems_Sensibilita;
            prg[a++] = Mems_Impulsi;
            prg[a++] = Mems_Integrazione;
            prg[a++] = Mems_RisparmioBatteria;
            // No protocol word or padding is written; everything after the last setting stays
            // zero.
            return prg;
        }
    }
}
