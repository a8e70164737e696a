/*
 * Holds ids, six router bytes, Flags and TempoDisplay, and converts them to and from a
 * little-endian byte image. The full image starts with a 10-byte header: system id, device id and
 * Routers. With IsLan set, both methods skip that header and start at Flags. The constructor
 * either decodes a full image or sets defaults.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace FendeLia
{
    /// <summary>
    /// The byte images are built field by field in the methods below, so this layout attribute does
    /// not set their offsets or byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PrgWlinkApe
    {
        public ushort IdSistema { get; set; }
        public ushort IdPeriferica { get; set; }
        public byte[] Routers { get; set; }
        
        //------------------------------------------------------------------
        public ushort Flags { get; set; }           //SOLO_STANDALONE_MODE=1;	TAMPER_INACTIVE=2 PROXY_INACTIVE 4
        //------------------------------------------------------------------
        public ushort TempoDisplay { get; set; }    //secondi (di default 10 secondi)

        /// <summary>
        /// A supplied image is decoded as a full (non-LAN) image and needs at least 14 bytes.
        /// </summary>
        public PrgWlinkApe(byte[] prg = null)
        {
            Routers = new byte[6];

            if (prg != null)
            {
                SetProgramming(prg);
            }
            else
            {
                // 6795 is 0x1A8B and is written as 0x8B, 0x1A; 512 is written as 0x00, 0x02.
                IdSistema = 6795;
                IdPeriferica = 512;
                Routers[0] = 0;
                Routers[1] = 0;
                Routers[2] = 0;
                Routers[3] = 0;
                Routers[4] = 0;
                Routers[5] = 0;
                Flags = 0;
                TempoDisplay = 10;
            }
        }

        //EnumFlags bit

        public enum EnumFlags : int
        {
            /// <summary>
            /// Bit masks for the low byte of Flags.
            /// </summary>
            SOLO_STANDALONE_MODE    = 0x0001,        //opera senza inviare al RF 
            TAMPER_INACTIVE         = 0x0002,        //Tamper non attivo
            PROXY_INACTIVE          = 0x0004,        //Antimask non attivo
        }



        /// <summary>
        /// Full image: header at 0–9, Flags at 10–11, TempoDisplay at 12–13. LAN image: Flags at
        /// 0–1, TempoDisplay at 2–3, and the ids and Routers keep their current values.
        /// </summary>
        public void SetProgramming(byte[] prg, bool IsLan = false)
        {
            int i = 0;
            if (!IsLan)
            {
                // Operands evaluate left to right, so the first byte is the low byte: 0x8B, 0x1A
                // gives 0x1A8B = 6795.
                IdSistema = (UInt16)((UInt16)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
                IdPeriferica = (UInt16)((UInt16)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
                Routers[0] = prg[i++];
                Routers[1] = prg[i++];
                Routers[2] = prg[i++];
                Routers[3] = prg[i++];
                Routers[4] = prg[i++];
                Routers[5] = prg[i++];
            }
            Flags = (ushort)((ushort)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
            TempoDisplay = (ushort)((ushort)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
        }

        /// <summary>
        /// Returns 48 bytes for the full image or 32 for LAN; only the first 14 or 4 bytes are
        /// written and the rest stay zero.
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
            prg[i++] = (byte)(Flags & 0xff);
            prg[i++] = (byte)((Flags >> 8) & 0xff);
            prg[i++] = (byte)(TempoDisplay & 0xff);
            prg[i++] = (byte)((TempoDisplay >> 8) & 0xff);
            return prg;
        }
    }
}
