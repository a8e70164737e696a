using System;
using FendeLia;
using Xunit;

namespace Tests.TorvaVo
{
    // The RS-485 windows read a detector's 256-byte block into these classes, let the user edit it
    // and write GetBuffer() back to the panel: a block read and written unchanged must reach the
    // panel as it came.
    public class RsDetectorBlockTests
    {
        // Little-endian words that read as distinct integers and as ordinary floats.
        private static byte[] Block(int usedBytes)
        {
            var b = new byte[256];
            for (int w = 0; w < usedBytes / 4; w++)
                BitConverter.GetBytes(0x3F000000u + (uint)w * 0x1235u).CopyTo(b, w * 4);
            return b;
        }

        [Fact]
        public void SensoreInterno_GuardianBlockComesBackUnchanged()
        {
            byte[] block = Block(64);
            Assert.Equal(block, new PrgRsGuardian(block).GetBuffer());
        }

        [Fact]
        public void Observer_KeepsTheGuardianWordsAndItsSnapshotWords()
        {
            byte[] block = Block(80);
            var det = new PrgRsSensoreObserver(block);
            Assert.Equal(new PrgRsGuardian(block).Mems_Integration, det.Mems_Integration);
            Assert.Equal(BitConverter.ToUInt32(block, 76), det.Snap_Shutter_Time);
            Assert.Equal(block, det.GetBuffer());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Innova_WholeBlockComesBackUnchanged(bool outdoor)
        {
            byte[] block = Block(256);
            PrgRsInnova det = outdoor ? new PrgRsInnovaOutdoor(block) : new PrgRsInnova(block);
            Assert.Equal(block, det.GetBuffer());
        }

        // The window switches a sector off by writing 0/0 and reads the ranges back as floats.
        [Fact]
        public void InnovaOutdoor_EditedSectorsAndWordsSurviveWriteThenRead()
        {
            var det = new PrgRsInnovaOutdoor(null);
            det.MinRangeByAngle[0] = 0.1F;
            det.MaxRangeByAngle[0] = 15;
            det.MaxRangeByAngle[6] = 7.5F;
            det.AlarmSpacing = 2.5F;
            det.Flags = 0x200 | 0x20;
            det.SnapShutterTime = 9;

            var back = new PrgRsInnovaOutdoor(det.GetBuffer());
            Assert.Equal(new[] { 0.1F, 0, 0, 0, 0, 0, 0 }, back.MinRangeByAngle);
            Assert.Equal(new[] { 15F, 0, 0, 0, 0, 0, 7.5F }, back.MaxRangeByAngle);
            Assert.Equal(2.5F, back.AlarmSpacing);
            Assert.Equal(0x220u, back.Flags);
            Assert.Equal(9u, back.SnapShutterTime);
        }
    }
}
