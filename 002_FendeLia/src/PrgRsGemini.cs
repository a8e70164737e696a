/*
 * Holds seven 32-bit programming values and maps them to and from a 256-byte buffer through the
 * Utils helpers, which move a shared pos_prg cursor. The order matches PrgRsBora, except that
 * Delay takes the place of Mode at the fifth position. Any non-null buffer is decoded, while null
 * loads defaults.
 */
namespace FendeLia
{
    public class PrgRsGemini
    {
        /// <summary>
        /// Bit masks combined into Flags; bits 0 to 2 are defined, and the default of 0 sets none
        /// of them.
        /// </summary>
        public enum enumFlags
        {
            IR_ANTIMASK = 0x0001,
            IR_ANTIMASK_SYSTEM_ON = 0x0002,
            HOT_CLIMATE_MODE = 0x0004
        };

        /// <summary>
        /// Values stored in Leds; the numbering matches PrgRsBora.enumLeds, with SOLO_ALLARME at 1.
        /// </summary>
        public enum enumLeds
        {
            SEMPRE_SPENTI,
            SOLO_ALLARME,
            SEMPRE_ATTIVI,
            ALLARME_SISTEMA_SPENTO
        }

        //*******************************************************************************************
        //*******************************************************************************************
        //*******************************************************************************************
        public PrgRsGemini(byte[] program)
        {
            // Allocated, but neither SetProgramming nor GetBuffer reads or writes it.
            Free = new byte[228];
            if (program != null)
                SetProgramming(program);
            else
            {
                // Sensibilita and Delay both default to 50, and RS_Address and RS_BaudRate stay 0.
                Sensibilita = 50;
                Delay = 50;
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
            // The fifth value, between Sensibilita and Flags; GetBuffer writes it at the same
            // place.
            Delay = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Flags = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Leds = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
        }

        public byte[] GetBuffer()
        {
            // Only the seven values are written; the rest of the 256 bytes stay as allocated.
            var prg = new byte[256]; int pos_prg = 0;
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RS_Address);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RS_BaudRate);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RsProtocol);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Sensibilita);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Delay);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Flags);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Leds);
            return (prg);
        }

        private byte[] Free { get; set; }
        public uint RS_Address { get; set; }
        public uint RS_BaudRate { get; set; }
        public uint RsProtocol { get; set; }
        public uint Sensibilita { get; set; }		// 10-100% - sara' applicata alla sola microonda quando flags=and_or_mw_only
        public uint Delay { get; set; }
        public uint Flags { get; set; }
        public uint Leds { get; set; }
    }
}
