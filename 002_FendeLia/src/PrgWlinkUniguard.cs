/*
 * Holds the programming settings of a device whose options are grouped as Mg, C1, C2 and Mems, and
 * copies them to and from a byte block in a fixed order, with multi-byte values low byte first. In
 * radio layout all 48 bytes are used: ten addressing bytes, eighteen single-byte settings, Gruppi,
 * fourteen Free bytes and WlinkProtocol at offsets 46 and 47. LAN layout drops the addressing
 * bytes, cuts Free to the ten bytes that fit in 32, and leaves out the protocol word.
 * SetProgramming and GetProgramming mirror each other field by field, so a radio block survives a
 * read and write unchanged.
 */
using System;

namespace FendeLia
{
    public class PrgWlinkUniguard
    {
        //Programmazione base
        public ushort IdSistema { get; set; }
        public ushort IdPeriferica { get; set; }
        public byte[] Routers { get; set; }

        //Programmazione
        public byte Inputs { get; set; }

        public byte MgFlags { get; set; }

        /// <summary>
        /// Members fall into groups that reuse the same low bits. The value 0x01, for example,
        /// belongs to MG_ACTIVE, CONTROLLO_BARRIERE, MEMS_ANIRIMOZIONE and SOLO_STANDALONE_MODE
        /// alike. Because the flag properties are plain bytes, the caller chooses which byte a
        /// member is tested against.
        /// </summary>
        [Flags]
        public enum EnumFlags
        {
            MG_ACTIVE = 0x01,
            C1_ACTIVE = 0x02,
            C2_ACTIVE = 0x04,
            MEMS_ACTIVE = 0x10,
            TAMPER_ACTIVE = 0x20,
            CONTROLLO_BARRIERE = 0x01,
            MEMS_ANIRIMOZIONE = 0x01,
            MEMS_SYSTEM_ON = 0x02,
            SOLO_STANDALONE_MODE = 0x1,
            BATTERY_3V = 0x2,
            NC_INPUTS = 0x4,
            NO_BATCHECK_LOW_TEMP = 0x8
        }

        public byte C1Flags { get; set; }

        public byte C1Impulsi { get; set; }
        public byte C1Integrazione { get; set; }
        public byte C2Flags { get; set; }
        public byte C2Impulsi { get; set; }
        public byte C2Integrazione { get; set; }

        public byte Supervisione { get; set; }
        public byte MemsFlags { get; set; }

        public byte MemsSensibilita { get; set; }
        public byte MemsImpulsi { get; set; }
        public byte MemsIntegrazione { get; set; }
        public byte VariFlags { get; set; }

        public byte MgBlockTime { get; set; }
        public byte RisparmioBatteriaC1 { get; set; }
        public byte RisparmioBatteriaC2 { get; set; }
        public byte RisparmioBatteriaMems { get; set; }

        /// <summary>
        /// Sent after the eighteen single-byte settings, least significant byte first.
        /// </summary>
        public uint Gruppi { get; set; }

        /// <summary>
        /// Public and replaceable. Its length (14 by default) decides where WlinkProtocol is read
        /// and written, and LAN layout needs at least ten elements.
        /// </summary>
        public byte[] Free { get; set; }

        //Protocollo RF > 1.02
        public UInt16 WlinkProtocol { get; set; }

        //****************************************************************
        public PrgWlinkUniguard(byte[] prg = null)
        {
            // Both arrays exist before SetProgramming fills them in place.
            Routers = new byte[6];
            Free = new byte[14];

            // A given array is parsed in radio layout and must hold 48 bytes.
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

                Inputs = 6;
                MgFlags = 0;
                C1Flags = 1;
                C1Impulsi = 0;
                C1Integrazione = 0;
                C2Flags = 0;
                C2Impulsi = 0;
                C2Integrazione = 0;
                Supervisione = 30;
                MemsFlags = 0x0;
                MemsSensibilita = 50;
                MemsImpulsi = 3;
                MemsIntegrazione = 2;
                VariFlags = 0;
                MgBlockTime = 0;
                RisparmioBatteriaC1 = 0;
                RisparmioBatteriaC2 = 0;
                RisparmioBatteriaMems = 0;
                // Unlike the other settings, Gruppi defaults to every bit set.
                Gruppi = 0xffffffff;
                WlinkProtocol = 0;
            }
        }

        //****************************************************************
        public void SetProgramming(byte[] prg, bool IsLan = false)
        {
            int a = 0;
            // A LAN block begins directly with Inputs at prg[0], and the addressing properties
            // keep their earlier values.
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

            Inputs = prg[a++];
            MgFlags = prg[a++];
            C1Flags = prg[a++];
            C1Impulsi = prg[a++];
            C1Integrazione = prg[a++];
            C2Flags = prg[a++];
            C2Impulsi = prg[a++];
            C2Integrazione = prg[a++];
            Supervisione = prg[a++];
            MemsFlags = prg[a++];
            MemsSensibilita = prg[a++];
            MemsImpulsi = prg[a++];
            MemsIntegrazione = prg[a++];
            VariFlags = prg[a++];
            MgBlockTime = prg[a++];
            RisparmioBatteriaC1 = prg[a++];
            RisparmioBatteriaC2 = prg[a++];
            RisparmioBatteriaMems = prg[a++];
            // Offsets 28 to 31 in radio layout, 18 to 21 over LAN. Example: bytes 0xFF, 0x00,
            // 0x00, 0x80 give 0x800000FF.
            Gruppi = (uint)(prg[a++] | (prg[a++] << 8) | (prg[a++] << 16) | (prg[a++] << 24));
            // After Gruppi, a is 32 in radio layout or 22 over LAN. LAN therefore reads 32 - 22 =
            // 10 Free bytes, and Free[10] to Free[13] keep their old contents.
            int num = IsLan ? 32 - a : Free.Length;
            for (int i = 0; i < num; i++)
            {
                Free[i] = prg[a++];
            }
            // Read low byte first from the last two bytes of the payload; the LAN block has none.
            if (!IsLan)
                WlinkProtocol = (ushort)(prg[a++] + (prg[a++] << 8));
        }

        //****************************************************************
        public byte[] GetProgramming(bool IsLan = false)
        {
            int a = 0;
            // Replaced by a 48-byte array in radio layout.
            byte[] prg = new byte[32];
            if (!IsLan)
            {
                prg = new byte[48];

                // Masking with 255 keeps the low byte, the same as masking with 0xff in the other
                // fields.
                prg[a++] = (byte)(IdSistema & 255);
                prg[a++] = (byte)(IdSistema >> 8);
                prg[a++] = (byte)(IdPeriferica & 255);
                prg[a++] = (byte)(IdPeriferica >> 8);
                prg[a++] = (byte)Routers[0];
                prg[a++] = (byte)Routers[1];
                prg[a++] = (byte)Routers[2];
                prg[a++] = (byte)Routers[3];
                prg[a++] = (byte)Routers[4];
                prg[a++] = (byte)Routers[5];
            }

            prg[a++] = Inputs;
            prg[a++] = MgFlags;
            prg[a++] = C1Flags;
            prg[a++] = (C1Impulsi);
            prg[a++] = (C1Integrazione);
            prg[a++] = (C2Flags);
            prg[a++] = (C2Impulsi);
            prg[a++] = (C2Integrazione);
            prg[a++] = (Supervisione);
            prg[a++] = (MemsFlags);
            prg[a++] = (MemsSensibilita);
            prg[a++] = (MemsImpulsi);
            prg[a++] = MemsIntegrazione;
            prg[a++] = VariFlags;
            prg[a++] = (MgBlockTime);
            prg[a++] = (RisparmioBatteriaC1);
            prg[a++] = (RisparmioBatteriaC2);
            prg[a++] = (RisparmioBatteriaMems);
            // Least significant byte first, so the default 0xffffffff becomes four 0xFF bytes.
            prg[a++] = (byte)(Gruppi & 0xff);
            prg[a++] = (byte)(Gruppi >> 8);
            prg[a++] = (byte)(Gruppi >> 16);
            prg[a++] = (byte)(Gruppi >> 24);
            // Writes Free in the same order that SetProgramming reads it, so unknown bytes survive
            // a round trip. Over LAN only what fits in the 32 bytes, and no protocol word.
            int num = IsLan ? 32 - a : Free.Length;
            for (int i = 0; i < num; i++)
            {
                prg[a++] = Free[i];
            }
            if (!IsLan)
            {
                prg[a++] = (byte)(WlinkProtocol & 0xff);
                prg[a++] = (byte)(WlinkProtocol >> 8);
            }
            // Radio output is exactly 48 bytes with the protocol word last. LAN output is 32 bytes
            // and ends with Free[9].
            return prg;
        }
    }
}
