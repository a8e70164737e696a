/*
 * Turns the Innova detector's 256-byte programming block into typed properties and back.
 * SetProgramming keeps a copy of the raw bytes, then reads the fields from offset 0 in a fixed
 * order. GetBuffer writes them back in that same order over a clone of that copy, so the two
 * sequences must stay aligned field for field. PrgRsInnovaOutdoor extends both methods from
 * InnovaEnd with eleven more words.
 */
using System;

namespace FendeLia
{
    /// <summary>
    /// Settings of the RS-485 Innova radar detector in its 256-byte block: ten little-endian U32
    /// words, the alarm spacing and the seven sectors' minimum and maximum ranges as floats
    /// (index 0 is sector 7, index 6 sector 1; 0/0 switches a sector off). The bytes after the
    /// last field go back as they were read.
    /// </summary>
    public class PrgRsInnova
    {
        /// <summary>
        /// Offset where the Innova fields end and the Outdoor words begin. Ten U32 words, one float
        /// and fourteen floats at 4 bytes each give 40 + 4 + 56 = 100.
        /// </summary>
        protected const int InnovaEnd = 100;
        /// <summary>
        /// Raw copy of the last block read, so GetBuffer can return every byte that no property
        /// covers unchanged.
        /// </summary>
        private byte[] Block = new byte[256];

        public PrgRsInnova(byte[] program)
        {
            // A null program leaves every property at its default and Block all zeros.
            if (program != null)
                SetProgramming(program);
        }

        public virtual void SetProgramming(byte[] prg)
        {
            // A fresh array on each call, so no bytes from an earlier block survive. Input shorter
            // than 256 bytes leaves the tail zero, and only the first 256 bytes of longer input
            // are kept.
            Block = new byte[256];
            Array.Copy(prg, Block, Math.Min(prg.Length, Block.Length));
            int p = 0;
            RS_Address = Utils.GetU32FromBuffer(ref prg, ref p);
            RS_Protocol = Utils.GetU32FromBuffer(ref prg, ref p);
            BleAccessValue = Utils.GetU32FromBuffer(ref prg, ref p);
            Leds = Utils.GetU32FromBuffer(ref prg, ref p);
            Ambient = Utils.GetU32FromBuffer(ref prg, ref p);
            Frequency = Utils.GetU32FromBuffer(ref prg, ref p);
            NearFarMovements = Utils.GetU32FromBuffer(ref prg, ref p);
            RightLeftMovements = Utils.GetU32FromBuffer(ref prg, ref p);
            Flags = Utils.GetU32FromBuffer(ref prg, ref p);
            Proportional = Utils.GetU32FromBuffer(ref prg, ref p);
            AlarmSpacing = Utils.BytesToFloat(ref prg, ref p);
            // Seven minimum ranges, then seven maximum ranges: bytes 44..71 and 72..99.
            for (int i = 0; i < 7; i++)
                MinRangeByAngle[i] = Utils.BytesToFloat(ref prg, ref p);
            for (int i = 0; i < 7; i++)
                MaxRangeByAngle[i] = Utils.BytesToFloat(ref prg, ref p);
        }

        public virtual byte[] GetBuffer()
        {
            // Cloning leaves Block untouched, so repeated calls return the same bytes. Only bytes
            // 0..99 are overwritten here.
            var prg = (byte[])Block.Clone(); int p = 0;
            Utils.AddU32ToBuffer(ref prg, ref p, RS_Address);
            Utils.AddU32ToBuffer(ref prg, ref p, RS_Protocol);
            Utils.AddU32ToBuffer(ref prg, ref p, BleAccessValue);
            Utils.AddU32ToBuffer(ref prg, ref p, Leds);
            Utils.AddU32ToBuffer(ref prg, ref p, Ambient);
            Utils.AddU32ToBuffer(ref prg, ref p, Frequency);
            Utils.AddU32ToBuffer(ref prg, ref p, NearFarMovements);
            Utils.AddU32ToBuffer(ref prg, ref p, RightLeftMovements);
            Utils.AddU32ToBuffer(ref prg, ref p, Flags);
            Utils.AddU32ToBuffer(ref prg, ref p, Proportional);
            Utils.FloatToBytes(ref prg, ref p, AlarmSpacing);
            // Reads indices 0..6, so an array given to the setter needs at least seven entries.
            for (int i = 0; i < 7; i++)
                Utils.FloatToBytes(ref prg, ref p, MinRangeByAngle[i]);
            for (int i = 0; i < 7; i++)
                Utils.FloatToBytes(ref prg, ref p, MaxRangeByAngle[i]);
            return prg;
        }

        public uint RS_Address { get; set; }
        public uint RS_Protocol { get; set; }
        public uint BleAccessValue { get; set; }
        public uint Leds { get; set; }
        public uint Ambient { get; set; }
        public uint Frequency { get; set; }
        public uint NearFarMovements { get; set; }
        public uint RightLeftMovements { get; set; }
        public uint Flags { get; set; }
        public uint Proportional { get; set; }
        public float AlarmSpacing { get; set; }
        public float[] MinRangeByAngle { get; set; } = new float[7];
        public float[] MaxRangeByAngle { get; set; } = new float[7];
    }

    /// <summary>
    /// Settings of the RS-485 Innova Outdoor: the Innova block followed, from byte 100, by the
    /// inhibition, MEMS, stationary-target and snapshot words.
    /// </summary>
    public class PrgRsInnovaOutdoor : PrgRsInnova
    {
        /// <summary>
        /// Passing null stops the base constructor from parsing, so the override runs once, from
        /// this constructor.
        /// </summary>
        public PrgRsInnovaOutdoor(byte[] program) : base(null)
        {
            if (program != null)
                SetProgramming(program);
        }

        public override void SetProgramming(byte[] prg)
        {
            // The base call resets Block and fills the Innova fields first; the Outdoor words are
            // then read from their own offset.
            base.SetProgramming(prg);
            // Eleven words starting at byte 100 occupy bytes 100..143.
            int p = InnovaEnd;
            InhibitionSensivity = Utils.GetU32FromBuffer(ref prg, ref p);
            MemsSensivity = Utils.GetU32FromBuffer(ref prg, ref p);
            MemsPulse = Utils.GetU32FromBuffer(ref prg, ref p);
            MemsIntegration = Utils.GetU32FromBuffer(ref prg, ref p);
            StationaryThreshold = Utils.GetU32FromBuffer(ref prg, ref p);
            MinStationaryDistance = Utils.GetU32FromBuffer(ref prg, ref p);
            MaxStationaryDistance = Utils.GetU32FromBuffer(ref prg, ref p);
            Snapshots = Utils.GetU32FromBuffer(ref prg, ref p);
            SnapDelay = Utils.GetU32FromBuffer(ref prg, ref p);
            SnapInhibit = Utils.GetU32FromBuffer(ref prg, ref p);
            SnapShutterTime = Utils.GetU32FromBuffer(ref prg, ref p);
        }

        public override byte[] GetBuffer()
        {
            // The base buffer already holds the Innova fields and the preserved tail; only bytes
            // 100..143 are replaced.
            var prg = base.GetBuffer(); int p = InnovaEnd;
            Utils.AddU32ToBuffer(ref prg, ref p, InhibitionSensivity);
            Utils.AddU32ToBuffer(ref prg, ref p, MemsSensivity);
            Utils.AddU32ToBuffer(ref prg, ref p, MemsPulse);
            Utils.AddU32ToBuffer(ref prg, ref p, MemsIntegration);
            Utils.AddU32ToBuffer(ref prg, ref p, StationaryThreshold);
            Utils.AddU32ToBuffer(ref prg, ref p, MinStationaryDistance);
            Utils.AddU32ToBuffer(ref prg, ref p, MaxStationaryDistance);
            Utils.AddU32ToBuffer(ref prg, ref p, Snapshots);
            Utils.AddU32ToBuffer(ref prg, ref p, SnapDelay);
            Utils.AddU32ToBuffer(ref prg, ref p, SnapInhibit);
            Utils.AddU32ToBuffer(ref prg, ref p, SnapShutterTime);
            return prg;
        }

        public uint InhibitionSensivity { get; set; }
        public uint MemsSensivity { get; set; }
        public uint MemsPulse { get; set; }
        public uint MemsIntegration { get; set; }
        public uint StationaryThreshold { get; set; }
        public uint MinStationaryDistance { get; set; }
        public uint MaxStationaryDistance { get; set; }
        public uint Snapshots { get; set; }
        public uint SnapDelay { get; set; }
        public uint SnapInhibit { get; set; }
        public uint SnapShutterTime { get; set; }
    }
}
