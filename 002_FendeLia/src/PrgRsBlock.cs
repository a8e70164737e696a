/*
 * Holds the programming of three channels: three shared serial settings, eight per-channel arrays
 * of three values each, and a 148-byte Free tail. SetProgramming and GetBuffer walk the same order
 * through the Utils helpers, passing the cursor pos_prg by ref so each read or write continues
 * where the last one ended. The order is the serial values, then Function[0..2], Condition[0..2]
 * and so on through Flags[0..2], then Free. At four bytes per value the 27 values take 108 bytes,
 * and with Free they fill the 256-byte buffer exactly.
 */
namespace FendeLia
{
    public class PrgRsBlock
    {
        /// <summary>
        /// Only NONE is defined; Flags[] values default to 0 because the arrays start zeroed.
        /// </summary>
        public enum enumFlags : uint
        {
            NONE = 0
        };

        /// <summary>
        /// Values stored in Function[]; by default only channel 0 is ALARM and the other two are
        /// NONE.
        /// </summary>
        public enum enumFunction : uint
        {
            NONE = 0,
            ALARM = 1,
            TAMPER = 2,
            MASK = 3,
            VIBRO = 4,
            REMOVAL = 5,
            SWITCH = 6,
            CONTACT = 7,
            PUSHBUTTON = 8
        };

        /// <summary>
        /// Values stored in Condition[]; numbering starts at 1, so a zero Condition matches no
        /// member.
        /// </summary>
        public enum enumCondition : uint
        {
            NC = 1,
            NA = 2,
            VMIN = 3,
            VMAX = 4,
            VMIN_VMAX = 5,
            PULSE_COUNTER = 6
        };

        //*******************************************************************************************
        //*******************************************************************************************
        //*******************************************************************************************

        public PrgRsBlock(byte[] program)
        {
            // All the arrays must exist before SetProgramming runs, because it assigns into their
            // elements rather than replacing them; without them decoding would throw
            // NullReferenceException.
            Function = new uint[3];
            Condition = new uint[3];
            Inertial = new uint[3];
            Pulse = new uint[3];
            Integration = new uint[3];
            Vmin = new uint[3];
            Vmax = new uint[3];
            Flags = new uint[3];
            // SetProgramming copies these 148 bytes in and GetBuffer copies them back out, so
            // bytes the class doesn't model pass through unchanged.
            Free = new byte[148];
            // Unlike PrgDsound, any non-null buffer is decoded, even an all-zero one; only null
            // selects the defaults.
            if (program != null)
                SetProgramming(program);
            else
            {
                // Defaults leave Flags and the serial settings at 0, and give every channel
                // Condition NC.
                Function[0] = (uint)enumFunction.ALARM;
                Function[1] = (uint)enumFunction.NONE;
                Function[2] = (uint)enumFunction.NONE;
                Condition[0] = (uint)enumCondition.NC;
                Condition[1] = (uint)enumCondition.NC;
                Condition[2] = (uint)enumCondition.NC;
                for (int i = 0; i < 3; i++) Inertial[i] = 5;
                for (int i = 0; i < 3; i++) Pulse[i] = 3;
                for (int i = 0; i < 3; i++) Integration[i] = 10;
                for (int i = 0; i < 3; i++) Vmin[i] = 10;
                // Every channel gets Vmin 10, below Vmax 90.
                for (int i = 0; i < 3; i++) Vmax[i] = 90;
            }
        }

        public void SetProgramming(byte[] prg)
        {
            int pos_prg = 0;
            // Order matters: each call reads at pos_prg and leaves the cursor after the value, so
            // swapping two lines swaps the fields they decode.
            RS_Address = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            RS_BaudRate = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            RsProtocol = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Function[0] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Function[1] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Function[2] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Condition[0] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Condition[1] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Condition[2] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Inertial[0] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Inertial[1] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Inertial[2] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Pulse[0] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Pulse[1] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Pulse[2] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Integration[0] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Integration[1] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Integration[2] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Vmin[0] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Vmin[1] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Vmin[2] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Vmax[0] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Vmax[1] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Vmax[2] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Flags[0] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Flags[1] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Flags[2] = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            // Indexes prg directly from wherever the Utils reads left pos_prg. A buffer too short
            // for the last 148 bytes throws IndexOutOfRangeException, which this method does not
            // catch.
            for (int i = 0; i < 148; i++) Free[i] = prg[pos_prg++];
        }

        public byte[] GetBuffer()
        {
            // The buffer is 256 bytes, which the 27 values plus Free fill when each value takes
            // four bytes.
            var prg = new byte[256]; int pos_prg = 0;
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RS_Address);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RS_BaudRate);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, RsProtocol);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Function[0]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Function[1]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Function[2]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Condition[0]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Condition[1]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Condition[2]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Inertial[0]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Inertial[1]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Inertial[2]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Pulse[0]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Pulse[1]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Pulse[2]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Integration[0]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Integration[1]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Integration[2]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Vmin[0]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Vmin[1]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Vmin[2]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Vmax[0]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Vmax[1]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Vmax[2]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Flags[0]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Flags[1]);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Flags[2]);
            // Copies Free back, so the tail read by SetProgramming comes out unchanged.
            for (int i = 0; i < 148; i++) prg[pos_prg++] = Free[i];

            return (prg);
        }

        /// <summary>
        /// Private, so callers can't read or replace the tail; it is exchanged only through the
        /// byte buffers.
        /// </summary>
        private byte[] Free { get; set; }
        public uint RS_Address { get; set; }
        public uint RS_BaudRate { get; set; }
        public uint RsProtocol { get; set; }
        public uint[] Function { get; set; }
        public uint[] Condition { get; set; }
        public uint[] Inertial { get; set; }
        public uint[] Pulse { get; set; }
        public uint[] Integration { get; set; }
        public uint[] Vmin { get; set; }
        public uint[] Vmax { get; set; }
        public uint[] Flags { get; set; }
    }
}
