/*
 * Holds the programming settings of one radio device and converts them to and from a fixed byte
 * block, with every multi-byte field stored low byte first. The constructor either fills in
 * defaults or passes a given array to SetProgramming in radio layout. GetProgramming writes the
 * same fields back in the same order, so a 48-byte radio block read and written again comes out
 * unchanged, including the bytes held in Free. The IsLan flag selects a shorter layout that drops
 * the ten addressing bytes at the front and the Free and WlinkProtocol bytes at the end. Both
 * methods advance one running index, so a field added to one must be added at the same position in
 * the other.
 */
using System;

namespace FendeLia
{
    public class PrgWlinkSensoreEsterno
    {
        //Programmazione base
        public ushort IdSistema { get; set; }
        public ushort IdPeriferica { get; set; }
        /// <summary>
        /// Six bytes copied as they are to offsets 4 to 9 of the radio block. Both methods index
        /// elements 0 to 5 directly, so an array shorter than six throws.
        /// </summary>
        public byte[] Routers { get; set; }

        //Programmazione
        public byte Sensibilita_ir { get; set; }

        public byte Sensibilita_mw { get; set; }
        public byte Supervisione { get; set; }
        public byte RisparmioBatteria { get; set; }

        /// <summary>
        /// Two bytes on the wire, low byte first. EnumFlags members are cast to and from ushort by
        /// the caller, because this is a plain number.
        /// </summary>
        public ushort Flags { get; set; }

        /// <summary>
        /// The first sixteen members cover every bit of Flags. The three MEMS_ members reuse 0x1,
        /// 0x2 and 0x4, so by value they cannot be told apart from SOLO_STANDALONE_MODE,
        /// LEDS_IN_ALARM and BATTERY_LED_FLASH.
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
            NO_BATCHECK_LOW_TEMP = 0x4000,
            HIGH_TEMPERATURE_ALARM = 0x8000,
            MEMS_ACTIVE = 0x001,
            MEMS_ANTIRIMOZIONE = 0x002,
            MEMS_SYSTEM_ON = 0x0004,
        }

        /// <summary>
        /// A 32-bit mask sent as four bytes, least significant first: 0x00000105 goes out as 05 01
        /// 00 00.
        /// </summary>
        public uint Gruppi { get; set; }

        public byte Mems_Flags { get; set; }
        public byte Mems_Sensibilita { get; set; }
        public byte Mems_Impulsi { get; set; }
        public byte Mems_Integrazione { get; set; }
        public byte Mems_RisparmioBatteria { get; set; }

        public byte AlarmPulseCounter { get; set; }
        public byte AlarmPulseIntegrator { get; set; }

        public byte Persistenza { get; set; }

        /// <summary>
        /// Eighteen bytes with no named meaning. Being private, this array is filled only by
        /// SetProgramming and written back unchanged by GetProgramming. Its length puts
        /// WlinkProtocol at offset 46.
        /// </summary>
        private byte[] Free { get; set; }

        //Protocollo RF > 1.02
        public ushort WlinkProtocol { get; set; }

        //****************************************************************
        public PrgWlinkSensoreEsterno(byte[] prg = null)
        {
            // Both arrays are allocated before SetProgramming runs, because that method writes
            // into them element by element rather than replacing them.
            Routers = new byte[6];
            Free = new byte[18];

            // A non-null array is always parsed in radio layout, so it must hold 48 bytes. The
            // defaults below apply only when no array is given.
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
                Persistenza = 20;
                WlinkProtocol = (byte)(0);
            }
        }

        //****************************************************************
        public void SetProgramming(byte[] prg, bool IsLan = false)
        {
            // Fields are read in wire order. C# evaluates operands left to right, so in an
            // expression like prg[a++] + (prg[a++] << 8) the first index is the low byte. The
            // array must hold 48 bytes (28 over LAN), or an IndexOutOfRangeException is thrown.
            // Over radio, Free and WlinkProtocol fill the block up to byte 48.
            int a = 0;
            // Over LAN these ten bytes are skipped and the payload starts at index 0.
            // Sensibilita_ir is then read from prg[0] instead of prg[10], and the addressing
            // properties keep their earlier values.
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
            // Example: bytes 0x40 and 0x08 give 0x40 + 0x0800 = 0x0840.
            Flags = (ushort)(prg[a++] + (prg[a++] << 8));
            // Each shifted byte occupies its own 8 bits, so OR here gives the same result as
            // addition.
            Gruppi = (uint)(prg[a++] | (prg[a++] << 8) | (prg[a++] << 16) | (prg[a++] << 24));
            Mems_Flags = prg[a++];
            Mems_Sensibilita = prg[a++];
            Mems_Impulsi = prg[a++];
            Mems_Integrazione = prg[a++];
            Mems_RisparmioBatteria = prg[a++];
            AlarmPulseCounter = prg[a++];
            AlarmPulseIntegrator = prg[a++];
            Persistenza = prg[a++];
            if (!IsLan)
            {
                // Fills the existing Free array from offsets 28 to 45 of the radio block.
                for (int i = 0; i < Free.Length; i++)
                    Free[i] = prg[a++];
                WlinkProtocol = (ushort)(prg[a++] + (prg[a++] << 8));
            }
        }

        //****************************************************************
        public byte[] GetProgramming(bool IsLan = false)
        {
            int a = 0;
            // The radio block is 48 bytes, all used (Free and WlinkProtocol last); the LAN block is
            // 32 bytes with 28 used, the rest staying zero.
            byte[] prg = new byte[32];
            // The larger array replaces the 32-byte one only in radio layout, where the addressing
            // bytes come first.
            if (!IsLan)
            {
                prg = new byte[48];

                // Low byte first, the inverse of SetProgramming: the default IdSistema 6795
                // (0x1A8B) becomes 0x8B followed by 0x1A.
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
            // The byte cast keeps only the low 8 bits, so the mask and the shift split the ushort
            // into its two bytes.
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
            prg[a++] = Persistenza;
            // Free's 18 bytes and the 2-byte protocol word fill the radio block exactly to 48
            // bytes.
            if (!IsLan)
            {
                for (int i = 0; i < Free.Length; i++)
                    prg[a++] = Free[i];
                prg[a++] = (byte)(WlinkProtocol & 0xff);
                prg[a++] = (byte)(WlinkProtocol >> 8);
            }
            // A new array is built on every call, so changing it does not affect this object.
            return prg;
        }
    }
}
