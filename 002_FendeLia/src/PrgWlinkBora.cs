/*
 * Holds sensitivity, supervision, battery-saving, flag, group and Mems parameters, and converts
 * them to and from a little-endian byte image. The full image starts with a 10-byte header holding
 * the ids and Routers; with IsLan set, both methods skip it. Fifteen parameter bytes follow in a
 * fixed order, and SetProgramming and GetProgramming must keep that order in step. The constructor
 * either decodes a full image or sets defaults.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace FendeLia
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PrgWlinkBora
    {
        public ushort IdSistema { get; set; }
        public ushort IdPeriferica { get; set; }
        public byte[] Routers { get; set; }
       
        //------------------------------------------------------------------
        public byte Sensibilita { get; set; }
        public byte Sensibilita_mw { get; set; }
        public byte Supervisione { get; set; }
        public byte RisparmioBatteria { get; set; }
        /// <summary>
        /// At offsets 14–15 of the full image, low byte first.
        /// </summary>
        public ushort Flags { get; set; }           //SOLO_STANDALONE_MODE=1;LEDS_IN_ALARM=2;BATTERY_LED_FLASH=4,TAMPER_INACTIVE=8
        /// <summary>
        /// 32-bit mask at offsets 16–19 of the full image, low byte first.
        /// </summary>
        public uint Gruppi { get; set; }
        public byte Mems_Flags { get; set; }
        public byte Mems_Sensibilita { get; set; }      //livello Mems
        public byte Mems_Impulsi { get; set; }          //impulsi a Mems
        public byte Mems_Integrazione { get; set; }     //secondi 
        public byte Mems_RisparmioBatteria { get; set; }      //secondi

        /// <summary>
        /// A supplied image is decoded as a full image and needs at least 25 bytes.
        /// </summary>
        public PrgWlinkBora(byte[] prg = null)
        {
            Routers = new byte[6];

            if (prg != null)
            {
                SetProgramming(prg);
            }
            else
            {
                // 6795 = 0x1A8B, written as 0x8B, 0x1A.
                IdSistema = 6795;
                IdPeriferica = 512;
                Routers[0] = 0;
                Routers[1] = 0;
                Routers[2] = 0;
                Routers[3] = 0;
                Routers[4] = 0;
                Routers[5] = 0;
                Sensibilita = 50;
                Sensibilita_mw = 50;
                Supervisione = 30;
                RisparmioBatteria = 5;          //5 minuti
                Flags = 0;
                Gruppi = 0;

                // 1 is the value of MEMS_ACTIVE in EnumFlags.
                Mems_Flags = 1;             //attivo
                Mems_Sensibilita = 50;
                Mems_Impulsi = 3;
                Mems_Integrazione = 2;
                Mems_RisparmioBatteria = 0;
            }
        }

        //EnumFlags bit
        [Flags]
        public enum EnumFlags : int
        {
            SOLO_STANDALONE_MODE = 0x0001,        //opera senza inviare al RF 
            LEDS_IN_ALARM = 0x0002,        //segnala con led la memoria di allarme
            BATTERY_LED_FLASH = 0x0004,        //spia batteria basa
            TAMPER_INACTIVE = 0x0008,        //Tamper non attivo
            FULL_INHIBIT_ON_DEACTIVATION = 0x0010, //inibizione a lungo termine su disattiv. di sistema
            MW_INHIBIT_ON_DEACTIVATION = 0x0020, //disattivazione su infrarosso su disattiv. di sistema
            PIR_DOUBLE_PULSE = 0x0040,
            BATTERY_SAVING_AUTORESTART = 0x0080,        //ripristina funzioni sensore dopo Risparmio Batterie
            LEDS_RADIO = 0x0100,
            ANTIMASK = 0x0200,
            ANTIMASK_SYSTEM_ON = 0x0400,
            HIGH_TEMPERATURE_ALARM = 0x0800,
            /// <summary>
            /// The three MEMS_ members reuse 0x01, 0x02 and 0x04, the same values as the first
            /// three members, so a combined value of this enum cannot tell them apart.
            /// </summary>
            MEMS_ACTIVE = 0x01,    //Antimask attivo
            MEMS_ANTIRIMOZIONE = 0x02,    //antirimozione attiva
            MEMS_SYSTEM_ON = 0x04,    //antimask attivo se sistema inserito     
        }

        /// <summary>
        /// Full image: header at 0–9, then the parameter bytes at 10–24. LAN image: the same
        /// parameters at 0–14, and the ids and Routers keep their current values.
        /// </summary>
        public void SetProgramming(byte[] prg, bool IsLan=false)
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
            Sensibilita = prg[i++];
            Sensibilita_mw = prg[i++];
            Supervisione = prg[i++];
            RisparmioBatteria = prg[i++];
            Flags = (ushort)((ushort)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
            // Little-endian read: bytes FF 00 00 00 give 0x000000FF = 255.
            Gruppi = (uint)((uint)(prg[i++]) + (((UInt32)(prg[i++])) << 8) + (((UInt32)(prg[i++])) << 16) + (((UInt32)(prg[i++])) << 24));

            Mems_Flags = prg[i++];
            Mems_Sensibilita = prg[i++];
            Mems_Impulsi = prg[i++];
            Mems_Integrazione = prg[i++];
            Mems_RisparmioBatteria = prg[i++];
        }

        /// <summary>
        /// Returns 48 bytes for the full image or 32 for LAN. The first 25 or 15 bytes are written
        /// and the remainder stays zero.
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
            prg[i++] = Sensibilita;
            prg[i++] = Sensibilita_mw;
            prg[i++] = Supervisione;
            prg[i++] = RisparmioBatteria;
            prg[i++] = (byte)(Flags & 0xff);
            prg[i++] = (byte)((Flags >> 8) & 0xff);
            // The shift by 0 keeps the lowest byte first, which matches the read in
            // SetProgramming.
            prg[i++] = (byte)((Gruppi >> 0) & 0xff);
            prg[i++] = (byte)((Gruppi >> 8) & 0xff);
            prg[i++] = (byte)((Gruppi >> 16) & 0xff);
            prg[i++] = (byte)((Gruppi >> 24) & 0xff);
            prg[i++] = Mems_Flags;
            prg[i++] = Mems_Sensibilita;
            prg[i++] = Mems_Impulsi;
            prg[i++] = Mems_Integrazione;
            prg[i++] = Mems_RisparmioBatteria;
            return prg;
        }
    }
}
