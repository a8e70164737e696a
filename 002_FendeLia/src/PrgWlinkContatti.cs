/*
 * Holds inputs, two contact channels with their pulse and integration settings, accelerometer
 * values, battery-saving times, groups and further flags, and converts them to and from a
 * little-endian byte image. The full image fills all 48 bytes: a 10-byte header, 22 parameter
 * bytes, C3 and C4 flags, 12 bytes written as zero, and WlinkProtocol. With IsLan set, both
 * methods drop the header and everything after Gruppi, which leaves 22 bytes. The constructor
 * either decodes a full image or sets defaults.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace FendeLia
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PrgWlinkContatti
    {
        //ingressi bit 
        [Flags]
        public enum enumInputs : int
        {
            /// <summary>
            /// Single-bit masks; 0x08 has no member.
            /// </summary>
            ACTIVE = 0x01,
            C1_ACTIVE = 0x02,
            C2_ACTIVE = 0x04,
            MEMS_ACTIVE = 0x10,
            TAMPER_ACTIVE = 0x20,
            C3_ACTIVE = 0x40,
            C4_ACTIVE = 0x80,
        }

        /// <summary>
        /// Members share values: 0x01 is used by four members and 0x02 by two, so a combined value
        /// of this enum cannot distinguish them.
        /// </summary>
        [Flags]
        public enum EnumFlags : int
        {
            CX_PUSHBUTTON_MODE = 0x0001,        //inviava segnali di passaggio 
            MG_ACTIVE = 0x01,             //Magnetico attivo
            ANTIMASK_ACTIVE = 0x40,             //Antimask attivo
            MEMS_ANTIRIMOZIONE = 0x01,    //antirimozione attiva
            MEMS_SYSTEM_ON = 0x02,    //antimask attivo se sistema inserito 
            SOLO_STANDALONE_MODE = 0x01,        //opera senza inviare al RF; messo a true la banatura supera a false
            NO_BATCHECK_LOW_TEMP = 0x02,        //non esegue il controllo del risparmio batterie con temperatura troppo bassa
            HIGH_TEMPERATURE_ALARM = 0x04,        //segnala se le temperatura supera i 40° prima del ripristino di temperatura
        }

        public ushort IdSistema { get; set; }
        public ushort IdPeriferica { get; set; }
        public byte[] Routers { get; set; }

        /// <summary>
        /// Offset 10 of the full image; offset 0 in LAN mode.
        /// </summary>
        public byte Inputs { get; set; }
        public byte MGFlags { get; set; }              // attivo ; inibizione; antimask attivo
        public byte C1_Flags { get; set; }             // attivo, inibizione; secondo contatto
        public byte C1_Impulsi { get; set; }
        public byte C1_Integrazione { get; set; }
        public byte C2_Flags { get; set; }
        public byte C2_Impulsi { get; set; }
        public byte C2_Integrazione { get; set; }
        public byte Supervisione { get; set; }
        public byte Mems_Flag { get; set; } // attivo; antirimozione : mems se sist. Inserito  
        public byte Acc_Sensibilita { get; set; }
        public byte Acc_Impulsi { get; set; }
        public byte Acc_Integrazione { get; set; }
        public byte Flags { get; set; }
        public byte Magnetico_RisparmioBatteria { get; set; }     //minuti
        public byte C1_Batteria { get; set; }                     //minuti, ripristino con tempo 
        public byte C2_Batteria { get; set; }
        public byte Mems_RisparmioBatteria { get; set; }      //secondi
        /// <summary>
        /// Offsets 28–31 of the full image, low byte first.
        /// </summary>
        public UInt32 Gruppi { get; set; }
        public byte C3_Flags { get; set; }
        public byte C4_Flags { get; set; }
        /// <summary>
        /// Present only in the full image, at offsets 46–47. The default path leaves it at 0, and a
        /// LAN read leaves it unchanged.
        /// </summary>
        public ushort WlinkProtocol { get; set; }


        /// <summary>
        /// A supplied image is decoded as a full image and needs all 48 bytes.
        /// </summary>
        public PrgWlinkContatti(byte[] prg = null)
        {
            Routers = new byte[6];

            if (prg != null)
            {
                SetProgramming(prg);
            }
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
                Inputs = 0;
                MGFlags = 0;
                C1_Flags = 0;
                C1_Impulsi = 0;
                C1_Integrazione = 0;
                C2_Flags = 0;
                C2_Impulsi = 0;
                C2_Integrazione = 0;
                Supervisione = 30;
                // 5 is 0x05, which sets bits 0 and 2.
                Mems_Flag = 5;
                Acc_Sensibilita = 50;
                Acc_Impulsi = 3;
                Acc_Integrazione = 2;
                Flags = 0;
                Magnetico_RisparmioBatteria = 0;
                C1_Batteria = 0;
                C2_Batteria=0;
                Mems_RisparmioBatteria = 0;
                // 0xFF sets the low eight group bits and is written as FF 00 00 00.
                Gruppi = 0xff;
                C3_Flags = 0;
                C4_Flags = 0;
            }
        }

        /// <summary>
        /// Full image: header at 0–9, parameters at 10–31, C3/C4 at 32–33, WlinkProtocol at 46–47.
        /// LAN image: the 22 parameter bytes at 0–21.
        /// </summary>
        public void SetProgramming(byte[] prg, bool IsLan = false)
        {
            int i = 0;

            if (!IsLan)
            {
                IdSistema = (UInt16)((UInt16)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
                IdPeriferica = (UInt16)((UInt16)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
                Routers[0] = prg[i++];
                Routers[1] = prg[i++];
                Routers[2] = prg[i++];
                Routers[3] = prg[i++];
                Routers[4] = prg[i++];
                Routers[5] = prg[i++];
            }
            Inputs = prg[i++];
            MGFlags = prg[i++];
            C1_Flags = prg[i++];
            C1_Impulsi = prg[i++];
            C1_Integrazione = prg[i++];
            C2_Flags = prg[i++];
            C2_Impulsi = prg[i++];
            C2_Integrazione = prg[i++];
            Supervisione = prg[i++];
            Mems_Flag = prg[i++];
            Acc_Sensibilita = prg[i++];
            Acc_Impulsi = prg[i++];
            Acc_Integrazione = prg[i++];
            Flags = prg[i++];
            Magnetico_RisparmioBatteria = prg[i++];
            C1_Batteria = prg[i++];
            C2_Batteria = prg[i++];
            Mems_RisparmioBatteria = prg[i++];
            Gruppi = (uint)((uint)(prg[i++]) + (((UInt32)(prg[i++])) << 8) + (((UInt32)(prg[i++])) << 16) + (((UInt32)(prg[i++])) << 24));

            // The fields after Gruppi exist only in the full image; in LAN mode C3_Flags, C4_Flags
            // and WlinkProtocol keep their current values.
            if (!IsLan)
            {
                C3_Flags = prg[i++];
                C4_Flags = prg[i++];
                int j=0;
                // Advances i past offsets 34–45 and discards their values; GetProgramming writes
                // zeros there.
                for (int k = 0; k < 12; k++) j = prg[i++];
                WlinkProtocol = (ushort)((ushort)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
            }
        }

        /// <summary>
        /// Returns 48 bytes for the full image or 32 for LAN, of which 22 are written and the rest
        /// stay zero.
        /// </summary>
        public byte[] GetProgramming(bool IsLan = false)
        {
            int i = 0;
            byte[] prg = new byte[32];

            if (!IsLan)
            {
                prg = new byte[48];
                prg[i++] = (byte)(this.IdSistema & 0xff);
                prg[i++] = (byte)((this.IdSistema >> 8) & 0xff);
                prg[i++] = (byte)(this.IdPeriferica & 0xff);
                prg[i++] = (byte)((this.IdPeriferica >> 8) & 0xff);
                prg[i++] = this.Routers[0];
                prg[i++] = this.Routers[1];
                prg[i++] = this.Routers[2];
                prg[i++] = this.Routers[3];
                prg[i++] = this.Routers[4];
                prg[i++] = this.Routers[5];
            }
            prg[i++] = Inputs;
            prg[i++] = MGFlags;
            prg[i++] = C1_Flags;
            prg[i++] = C1_Impulsi;
            prg[i++] = C1_Integrazione;
            prg[i++] = C2_Flags;
            prg[i++] = C2_Impulsi;
            prg[i++] = C2_Integrazione;
            prg[i++] = Supervisione;
            prg[i++] = Mems_Flag;
            prg[i++] = Acc_Sensibilita;
            prg[i++] = Acc_Impulsi;
            prg[i++] = Acc_Integrazione;
            prg[i++] = Flags;
            prg[i++] = Magnetico_RisparmioBatteria;
            prg[i++] = C1_Batteria;
            prg[i++] = C2_Batteria;
            prg[i++] = Mems_RisparmioBatteria;
            prg[i++] = (byte)((Gruppi >> 0) & 0xff);
            prg[i++] = (byte)((Gruppi >> 8) & 0xff);
            prg[i++] = (byte)((Gruppi >> 16) & 0xff);
            prg[i++] = (byte)((Gruppi >> 24) & 0xff);
            if (!IsLan)
            {
                prg[i++] = C3_Flags;
                prg[i++] = C4_Flags;
                // Zero-fills offsets 34–45 so that WlinkProtocol lands at 46–47 and the array is
                // filled to its end.
                for (int j = 0; j < 12; j++) prg[i++] = 0;
                prg[i++] = (byte)(WlinkProtocol & 0xff);
                prg[i++] = (byte)((WlinkProtocol >> 8) & 0xff);
            }
            return prg;
        }
    }
}
