/*
 * Holds ids, Routers, a flag byte and two output times, and converts them to and from a
 * little-endian byte image. The full image has a 10-byte header with the ids and Routers; with
 * IsLan set, both methods skip it and start at Flags. The constructor either decodes a full image
 * or sets defaults, and both methods must keep the same field order.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace FendeLia
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PrgWlinkExtender
    {
        public ushort IdSistema { get; set; }
        public ushort IdPeriferica { get; set; }
        public byte[] Routers { get; set; }
        
        //------------------------------------------------------------------
        public byte Flags { get; set; }
        /// <summary>
        /// Offsets 11–12 of the full image, low byte first; Out2Time follows at 13–14.
        /// </summary>
        public ushort Out1Time { get; set; }
        public ushort Out2Time { get; set; }

        /// <summary>
        /// A supplied image is decoded as a full image and needs at least 15 bytes.
        /// </summary>
        public PrgWlinkExtender(byte[] prg = null)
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
                // 0x02 is TAMPER_ACTIVE in EnumFlagsExtender.
                Flags = 0x02;
                // 60 is written as 0x3C, 0x00.
                Out1Time = 60;
                Out2Time = 60;
            }
        }

        //EnumFlagsExtender bit
        [Flags]
        public enum EnumFlagsExtender : int
        {
            SOLO_STANDALONE_MODE = 0x0001,        //opera senza inviare al RF 
            TAMPER_ACTIVE = 0x0002,
            WLINK_CHECK = 0x0004,
            IF4_EXLCUSION = 0x0008,
            IF8_EXCLUSION = 0x0010,
            INPUT1_ON = 0x020,          // inseritore attivo
            INPUT2_ON = 0x040,          // inseritore attivo
        }

        /// <summary>
        /// Full image: header at 0–9, Flags at 10, Out1Time at 11–12, Out2Time at 13–14. LAN image:
        /// the same fields at 0–4, and the ids and Routers keep their current values.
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
            Flags = prg[i++];
            Out1Time = (ushort)((ushort)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
            Out2Time = (ushort)((ushort)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
        }

        /// <summary>
        /// Returns 48 bytes for the full image or 32 for LAN. The first 15 or 5 bytes are written
        /// and the rest stay zero.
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
            prg[i++] = this.Flags;
            prg[i++] = (byte)(Out1Time & 0xff);
            prg[i++] = (byte)((Out1Time >> 8) & 0xff);
            prg[i++] = (byte)(Out2Time & 0xff);
            prg[i++] = (byte)((Out2Time >> 8) & 0xff);
            return prg;
        }
    }
}
