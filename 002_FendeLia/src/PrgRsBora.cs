/*
 * Holds seven 32-bit programming values and maps them to and from a 256-byte buffer through the
 * Utils helpers, which advance a shared pos_prg cursor. SetProgramming and GetBuffer use the same
 * order: the serial settings first, then Sensibilita, Mode, Flags and Leds. A change to one method
 * must be mirrored in the other. Free is allocated but is not part of the exchanged bytes.
 */
namespace FendeLia
{
    public class PrgRsBora
    {
        /// <summary>
        /// Bit masks for Flags; only bit 0 is defined.
        /// </summary>
        public enum enumFlags
        {
            MDU_ALWAYS_ON = 0x0001  // microonda sempre attiva, no pirodetector
        };

        /// <summary>
        /// Values stored in Leds; the default, SOLO_ALLARME, is 1.
        /// </summary>
        public enum enumLeds
        {
            SEMPRE_SPENTI,
            SOLO_ALLARME,
            SEMPRE_ATTIVI,
            ALLARME_SISTEMA_SPENTO
        }

        /// <summary>
        /// Values stored in Mode, 0 to 3; the default, AND_OR_STANDARD, is 0.
        /// </summary>
        public enum enumMode
        {
            AND_OR_STANDARD,
            AND_OR_STANDARD_WITH_MW_MASK,
            AND_OR_PURE_OR,
            AND_OR_MW_ONLY
        }

        //*******************************************************************************************
        //*******************************************************************************************
        //*******************************************************************************************

        public PrgRsBora(byte[] program)
        {
            // 228 bytes, which with seven four-byte values would make 256; neither SetProgramming
            // nor GetBuffer uses it.
            Free = new byte[228];
            // Only null selects the defaults; any other buffer is decoded.
            if (program != null)
                SetProgramming(program);
            else
            {
                // The defaults leave RS_Address and RS_BaudRate at 0.
                Sensibilita = 50;
                Mode = (uint)enumMode.AND_OR_STANDARD;
                Leds = (uint)enumLeds.SOLO_ALLARME;
                Flags = 0;
                RsProtocol = 0;
            }
        }

        public void SetProgramming(byte[] prg)
        {
            int pos_prg = 0;
            RS_Address = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            RS_BaudRate = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            RsProtocol = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Sensibilita = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Mode = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Flags = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Leds = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
        }

        public byte[] GetBuffer()
        {
            // The buffer is 256 bytes, but only the seven values are written into it.
            var prg = new byte[256]; int pos_prg = 0;
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RS_Address);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RS_BaudRate);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RsProtocol);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Sensibilita);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Mode);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Flags);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Leds);

            return (prg);
        }

        private byte[] Free { get; set; }
        public uint RS_Address { get; set; }
        public uint RS_BaudRate { get; set; }
        public uint RsProtocol { get; set; }
        public uint Sensibilita { get; set; }		// 10-100% - sara' applicata alla sola microonda quando flags=and_or_mw_only
        public uint Mode { get; set; }
        public uint Flags { get; set; }
        public uint Leds { get; set; }
    }
}
