/*
 * Holds ids, six 4-byte router lists, Flags and TxPower, and converts them to and from a
 * little-endian 48-byte image. Both methods always include the 4-byte id header. Router bytes are
 * interleaved across the six lists instead of being stored list by list, so the read loop and the
 * write loop must keep the same nesting. The constructor either decodes an image or sets defaults.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace FendeLia
{
    public class PrgWlinkCryptoTwin
    {
        public ushort IdSistema { get; set; }
        public ushort IdPeriferica { get; set; }
        /// <summary>
        /// The constructor allocates each router list with exactly 4 bytes, and both loops index
        /// 0..3.
        /// </summary>
        public byte[] Routers1 { get; set; }
        public byte[] Routers2 { get; set; }
        public byte[] Routers3 { get; set; }
        public byte[] Routers4 { get; set; }
        public byte[] Routers5 { get; set; }
        public byte[] Routers6 { get; set; }
        //------------------------------------------------------------------
        public ushort Flags { get; set; }           //SOLO_STANDALONE_MODE=1;	TAMPER_INACTIVE=2 PROXY_INACTIVE 4
        public ushort TxPower { get; set; }
        public ushort CryptoCode { get; set; }      //usato anche su OF per controllo disinseritore Crypto Twin
        public UInt32 SynchroValue { get; set; }       //usato anche su OF per controllo disinseritore Crypto Twin

        //EnumFlags bit
        [Flags]
        public enum EnumFlags : int
        {
            SOLO_STANDALONE_MODE = 0x0001,        //opera senza inviare al RF 
            DIRECT_CONNECTION = 0x0002,        //opera con cavi diretti
            NO_PANIC_SIGNAL = 0x0004,        //no pulsante panico
            PANIC_ANY_KEY = 0x0008,        //qualsiasi pulsante genera panico su un offline
            FUNCTION_KEY = 0x0010,        //abilita pulsanti funzione
            CMD_KEY = 0x0020,        //abilita pulsanti comandi aggiuntivi
        }


        /// <summary>
        /// A supplied image needs at least 32 bytes.
        /// </summary>
        public PrgWlinkCryptoTwin(byte[] prg = null)
        {
            Routers1 = new byte[4];
            Routers2 = new byte[4];
            Routers3 = new byte[4];
            Routers4 = new byte[4];
            Routers5 = new byte[4];
            Routers6 = new byte[4];
           
            if (prg != null)
            {
                SetProgramming(prg);
            }
            else
            {
                // 6795 = 0x1A8B, written as 0x8B, 0x1A.
                IdSistema = 6795;
                IdPeriferica = 512;

                for (int i = 0; i < 4; i++)
                {
                    Routers1[i] = 0;
                    Routers2[i] = 0;
                    Routers3[i] = 0;
                    Routers4[i] = 0;
                    Routers5[i] = 0;
                    Routers6[i] = 0;
                }

                Flags = 0;
                TxPower = 0;
            }
        }

        /// <summary>
        /// Layout: ids at 0–3, router bytes at 4–27, Flags at 28–29 and TxPower at 30–31, each
        /// multi-byte value low byte first.
        /// </summary>
        public void SetProgramming(byte[] prg)
        {
            int i = 0;

            IdSistema = (UInt16)((UInt16)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
            IdPeriferica = (UInt16)((UInt16)(prg[i++]) + (((UInt16)(prg[i++])) << 8));

            // Each pass takes one byte from every list, so byte 4 is Routers1[0], byte 5 is
            // Routers2[0], and Routers3[2] sits at 4 + 2*6 + 2 = 18.
            for (int j = 0; j < 4; j++)
            {
                Routers1[j] = prg[i++];
                Routers2[j] = prg[i++];
                Routers3[j] = prg[i++];
                Routers4[j] = prg[i++];
                Routers5[j] = prg[i++];
                Routers6[j] = prg[i++];
            }

            Flags = (ushort)((ushort)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
            TxPower = (ushort)((ushort)(prg[i++]) + (((UInt16)(prg[i++])) << 8));
        }

        /// <summary>
        /// Returns 48 bytes; offsets 32–47 stay zero.
        /// </summary>
        public byte[] GetProgramming(bool IsLan = false)
        {
            int i = 0;
            byte[] prg = new byte[48];

            prg[i++] = (byte)(this.IdSistema & 0xff);
            prg[i++] = (byte)((this.IdSistema >> 8) & 0xff);
            prg[i++] = (byte)(this.IdPeriferica & 0xff);
            prg[i++] = (byte)((this.IdPeriferica >> 8) & 0xff);

            // The nesting here must match the read loop so that each router byte returns to the
            // same list and slot.
            for (int j = 0; j < 4; j++)
            {
                prg[i++] = Routers1[j];
                prg[i++] = Routers2[j];
                prg[i++] = Routers3[j];
                prg[i++] = Routers4[j];
                prg[i++] = Routers5[j];
                prg[i++] = Routers6[j];
            }

            prg[i++] = (byte)(Flags & 0xff);
            prg[i++] = (byte)((Flags >> 8) & 0xff);
            prg[i++] = (byte)(TxPower & 0xff);
            prg[i++] = (byte)((TxPower >> 8) & 0xff);
            return prg;
        }
    }
}
