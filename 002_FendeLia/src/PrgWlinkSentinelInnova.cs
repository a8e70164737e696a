/*
 * Holds the programming settings of a further radio device and copies them to and from a byte
 * block in one fixed order, with multi-byte values low byte first. Besides the shared sensor
 * fields it carries MinDistance, MaxDistance, a Dummy byte and a public 16-byte Free area. These
 * fill the 48-byte radio block exactly, with WlinkProtocol in its last two bytes. LAN layout drops
 * the ten addressing bytes and cuts Free to what fits in 32 bytes, which leaves out its last four
 * bytes and the protocol word. SetProgramming and GetProgramming mirror each other, so any change
 * to the field order must be made in both.
 */
using System;

namespace FendeLia
{
    public class PrgWlinkSentinelInnova
    {
        //Programmazione base
        public ushort IdSistema { get; set; }
        public ushort IdPeriferica { get; set; }
        public byte[] Routers { get; set; }

        //Programmazione
        public byte Sensibilita_ir { get; set; }

        public byte Sensibilita_mw { get; set; }
        public byte Supervisione { get; set; }
        public byte RisparmioBatteria { get; set; }

        /// <summary>
        /// Two bytes on the wire, low byte first. Its bits are named by EnumFlags.
        /// </summary>
        public ushort Flags { get; set; }

        /// <summary>
        /// Fifteen single-bit members cover 0x0001 to 0x4000, leaving 0x8000 unnamed. The MEMS_
        /// members reuse 0x1, 0x2 and 0x4, so by value they match the first three members.
        /// </summary>
        [Flags]
        public enum EnumFlags
        {
            SOLO_STANDALONE_MODE = 0x0001,
            LEDS_IN_ALARM = 0x0002,
            BATTERY_LED_FLASH = 0x0004,
            TAMPER_INACTIVE = 0x0008,
            FULL_INHIBIT_SYSTEM_OFF = 0x0010,
            MW_INHIBIT_SYSTEM_OFF = 0x0020,
            BATTERY_SAVING_AUTORESTART = 0x0040,
            LEDS_RADIO = 0x0080,
            ANTIMASK = 0x0100,
            ANTIMASK_SYSTEM_ON = 0x0200,
            SINGLE_INFRARED = 0x0400,
            HOT_CLIMATE_MODE = 0x0800,
            INFRARED_ALARM = 0x1000,
            PIR_DOUBLE_PULSE = 0x2000,
            MDU_LOW_GAIN = 0x4000,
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

        public byte AlarmPulseCounter { get; set; }
        public byte AlarmPulseIntegrator { get; set; }


        /// <summary>
        /// One byte each, stored right after AlarmPulseIntegrator at offsets 27 and 28 of the radio
        /// block.
        /// </summary>
        public byte MinDistance { get; set; }
        public byte MaxDistance { get; set; }

        /// <summary>
        /// Read and written like any other field but given no default, so a new object sends 0.
        /// </summary>
        public byte Dummy { get; set; }

        /// <summary>
        /// Must stay 16 bytes long. Its length decides where WlinkProtocol goes, and a longer array
        /// makes GetProgramming run past the 48-byte block. LAN layout needs at least 12 elements.
        /// </summary>
        public byte[] Free { get; set; }

        //Protocollo RF > 1.02
        public ushort WlinkProtocol { get; set; }

        //****************************************************************
        public PrgWlinkSentinelInnova(byte[] prg = null)
        {
            Routers = new byte[6];
            // Allocated before SetProgramming so that method can fill it in place.
            Free = new byte[16];
            // A given array is parsed in radio layout. Without one, Free, Dummy and WlinkProtocol
            // stay zero.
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


                Sensibilita_ir = 50;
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
                AlarmPulseCounter = 0;
                AlarmPulseIntegrator = 0;
                MinDistance = 1;
                MaxDistance = 18;
            }
        }

        //****************************************************************
        public void SetProgramming(byte[] prg, bool IsLan = false)
        {
            // The input must reach past WlinkProtocol: 10 addressing bytes plus 38 payload bytes.
            // Over LAN the block is 32 bytes: the payload up to byte 32, without WlinkProtocol.
            int a = 0;
            // In LAN layout these ten bytes are absent, so the addressing properties keep their
            // values and the payload starts at prg[0].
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

            Sensibilita_ir = prg[a++];
            Sensibilita_mw = prg[a++];
            Supervisione = prg[a++];
            RisparmioBatteria = prg[a++];
            // Low byte first: 0x00 and 0x40 give 0x4000.
            Flags = (ushort)(prg[a++] + (prg[a++] << 8));
            Gruppi = (uint)(prg[a++] | (prg[a++] << 8) | (prg[a++] << 16) | (prg[a++] << 24));
            Mems_Flags = prg[a++];
            Mems_Sensibilita = prg[a++];
            Mems_Impulsi = prg[a++];
            Mems_Integrazione = prg[a++];
            Mems_RisparmioBatteria = prg[a++];
            AlarmPulseCounter = prg[a++];
            AlarmPulseIntegrator = prg[a++];

            MinDistance = prg[a++];
            MaxDistance = prg[a++];
            Dummy = prg[a++];
            // After Dummy, a is 30 in radio layout and 20 over LAN. LAN therefore reads 32 - 20 =
            // 12 Free bytes, and Free[12] to Free[15] keep what they held.
            int num = IsLan ? 32 - a : Free.Length;
            for (int i = 0; i < num; i++)
                Free[i] = prg[a++];
            // Radio only: offsets 46 and 47, low byte first.
            if (!IsLan)
                WlinkProtocol = (ushort)(prg[a++] + (prg[a++] << 8));
        }

        //****************************************************************
        public byte[] GetProgramming(bool IsLan = false)
        {
            int a = 0;
            // Starts as the 32-byte LAN block and is replaced by a 48-byte one when the addressing
            // bytes are included.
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

            prg[a++] = Sensibilita_ir;
            prg[a++] = Sensibilita_mw;
            prg[a++] = Supervisione;
            prg[a++] = RisparmioBatteria;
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
            prg[a++] = (AlarmPulseCounter);
            prg[a++] = (AlarmPulseIntegrator);

            // The distance bytes and Dummy end at offset 29 in radio layout and offset 19 over
            // LAN.
            prg[a++] = MinDistance;
            prg[a++] = MaxDistance;
            prg[a++] = Dummy;

            // Writes the whole Free array, or over LAN what fits in the 32 bytes. Its length decides
            // where the protocol word is placed.
            int num = IsLan ? 32 - a : Free.Length;
            for (int i = 0; i < num; i++)
                prg[a++] = Free[i];

            if (!IsLan)
            {
                prg[a++] = (byte)(WlinkProtocol & 0xff);
                prg[a++] = (byte)(WlinkProtocol >> 8);
            }
            // Radio output ends with WlinkProtocol at offsets 46 and 47. LAN output ends with
            // Free[11] at offset 31.
            return prg;
        }
    }
}
