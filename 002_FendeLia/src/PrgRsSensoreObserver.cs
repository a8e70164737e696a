namespace FendeLia
{
    /// <summary>
    /// Settings of the RS-485 Observer: the 16 words of the Guardian block followed by the four
    /// snapshot words (bytes 64..79); the rest of the 256-byte block stays zero.
    /// </summary>
    public class PrgRsSensoreObserver : PrgRsGuardian
    {
        public PrgRsSensoreObserver(byte[] program) : base(null)
        {
            if (program != null)
                SetProgramming(program);
        }

        public new void SetProgramming(byte[] prg)
        {
            base.SetProgramming(prg);
            int pos_prg = 64;
            Snapshot = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Snap_Delay = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Snap_Inhibit = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
            Snap_Shutter_Time = Utils.GetU32FromBuffer(ref prg, ref pos_prg);
        }

        public new byte[] GetBuffer()
        {
            var prg = base.GetBuffer(); int pos_prg = 64;
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Snapshot);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Snap_Delay);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Snap_Inhibit);
            Utils.AddU32ToBuffer(ref prg, ref pos_prg, Snap_Shutter_Time);
            return (prg);
        }

        public uint Snapshot { get; set; }
        public uint Snap_Delay { get; set; }
        public uint Snap_Inhibit { get; set; }
        public uint Snap_Shutter_Time { get; set; }
    }
}
