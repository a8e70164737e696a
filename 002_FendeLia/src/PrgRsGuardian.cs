/*
 * Holds sixteen 32-bit programming values and converts them to and from a 256-byte buffer through
 * the Utils helpers, which advance the shared cursor pos_prg. Its order differs from the other
 * serial classes here: RsProtocol is the last value instead of the third, so the value read after
 * RS_BaudRate is Sensibilita. SetProgramming and GetBuffer list the values in the same order and
 * must stay aligned. Null selects defaults, and any other buffer is decoded without range checks.
 */
namespace FendeLia
{
    public class PrgRsGuardian
    {
        /// <summary>
        /// Bit masks for Flags; bits 0 to 3 are defined, and the default is 0.
        /// </summary>
        public enum enumFlags
        {
            SM_SINGLE_PIR = 0x0001,
            SM_HOT_CLIMATE = 0x0002,
            MICROWAVE_ALWAYS_ON = 0x0004,
            HIGH_TEMPERATURE_ALARM = 0x0008
        };

        /// <summary>
        /// The numbering differs from the Leds enums of PrgRsBora and PrgRsGemini: SOLO_ALLARME is
        /// 0 here and 1 there, so Leds values can't be swapped between them.
        /// </summary>
        public enum enumLeds
        {
            SOLO_ALLARME = 0,		// impostazione standard
            SEMPRE_SPENTI = 1,
            SEMPRE_ATTIVI = 2,
            TUTTI_SPENTI = 3
        }

        /// <summary>
        /// Values stored in Mode, 0 to 3.
        /// </summary>
        public enum enumMode
        {
            AND_STANDARD = 0,	// impostazione standard
            AND_STANDARD_CON_ANTIMASK = 1,
            OR_TECNOLOGIE = 2,
            ONLY_MICROONDA = 3
        }

        /// <summary>
        /// enumIR and enumMEMS share the same three values, used for IR and Mems respectively; both
        /// default to ATTIVO_SISTEMA_ACCESO (2).
        /// </summary>
        public enum enumIR
        {
            SEMPRE_INATTIVO = 0,
            SEMPRE_ATTIVO,
            ATTIVO_SISTEMA_ACCESO
        }

        public enum enumMEMS
        {
            SEMPRE_INATTIVO = 0,
            SEMPRE_ATTIVO,
            ATTIVO_SISTEMA_ACCESO
        }

        //*******************************************************************************************
        //*******************************************************************************************
        //*******************************************************************************************
        public PrgRsGuardian(byte[] program)
        {
            // 192 bytes, because sixteen four-byte values take 64 and 64 + 192 = 256; Free itself
            // is not exchanged by either method.
            Free = new byte[192];
            if (program != null)
                SetProgramming(program);
            else
            {
                Sensibilita = 50;   // impostazione standard
                Delay = 50;         // impostazione standard
                Mode = (uint)enumMode.AND_STANDARD;
                Leds = (uint)enumLeds.SOLO_ALLARME;
                Flags = 0;
                // All 32 bits set by default.
                Gruppi = 0xFFFFFFFF;
                StandBy = 0;
                IR = (uint)enumIR.ATTIVO_SISTEMA_ACCESO;
                IR_Sensibilita = 50;
                Mems = (uint)enumMEMS.ATTIVO_SISTEMA_ACCESO;
                Mems_Sensibilita = 50;
                // Mems_Pulse and Mems_Integration both default to 5, and RS_Address and
                // RS_BaudRate stay 0.
                Mems_Pulse = 5;
                Mems_Integration = 5;
                RsProtocol = 0;
            }
        }

        public void SetProgramming(byte[] prg)
        {
            int pos_prg = 0;
            RS_Address = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            RS_BaudRate = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            // The third value is Sensibilita here, not RsProtocol as in the other classes.
            Sensibilita = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Delay = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Mode = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Leds = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Flags = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Gruppi = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            StandBy = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            IR = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            IR_Sensibilita = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Mems = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Mems_Sensibilita = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Mems_Pulse = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Mems_Integration = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            // The sixteenth and last value; reading it last keeps the layout in step with
            // GetBuffer.
            RsProtocol = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
        }

        public byte[] GetBuffer()
        {
            var prg = new byte[256]; int pos_prg = 0;
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RS_Address);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RS_BaudRate);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Sensibilita);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Delay);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Mode);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Leds);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Flags);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Gruppi);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, StandBy);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, IR);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, IR_Sensibilita);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Mems);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Mems_Sensibilita);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Mems_Pulse);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Mems_Integration);
            // Written last to match the order in SetProgramming.
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RsProtocol);
            return (prg);
        }

        private byte[] Free { get; set; }
        public uint RS_Address { get; set; }
        public uint RS_BaudRate { get; set; }
        public uint Sensibilita { get; set; }		// 10-100% - sara' applicata alla sola microonda quando mode=and_or_mw_only
        public uint Delay { get; set; }
        public uint Mode { get; set; }
        public uint Leds { get; set; }			// qui flags va dal bit0 fino al bit7 così da utilizzare 4 bytes.
        public uint Flags { get; set; }
        public uint Gruppi { get; set; }
        public uint StandBy { get; set; }
        public uint IR { get; set; }
        public uint IR_Sensibilita { get; set; }
        public uint Mems { get; set; }
        public uint Mems_Sensibilita { get; set; }
        public uint Mems_Pulse { get; set; }
        public uint Mems_Integration { get; set; }
        public uint RsProtocol { get; set; }
    }
}
