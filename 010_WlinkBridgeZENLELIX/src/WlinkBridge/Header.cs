using System;
using iMX;

namespace WlinkBridge
{
    /// <summary>
    /// Header of a .wlb file, before the programming image: the save date, the Wlink system id
    /// the radio commands use, and the device's model code and firmware version (0 when not
    /// known).
    /// </summary>
    public class Header
    {
        public const int Size = 9;

        /// <summary>
        /// Day in bits 0-7, month in bits 8-15, years since 2000 from bit 16 (set by "Salva").
        /// </summary>
        public uint TimeStamp;
        /// <summary>
        /// Starts as the program's default system id, the first preset.
        /// </summary>
        public ushort RadioId = 6795;
        public byte IdDispositivo;
        public byte VersionePrincipale;
        public byte VersioneRevisioni;

        /// <summary>
        /// Reads Size bytes at offset, little-endian, and leaves offset after them.
        /// </summary>
        public void ReadData(byte[] buf, ref int offset)
        {
            TimeStamp = Utils.BytesToUInt32(buf, offset, TypeEndian.LITTLE_ENDIAN); offset += 4;
            RadioId = Utils.BytesToUInt16(buf, offset, TypeEndian.LITTLE_ENDIAN); offset += 2;
            IdDispositivo = buf[offset++];
            VersionePrincipale = buf[offset++];
            VersioneRevisioni = buf[offset++];
        }

        public byte[] GetData()
        {
            byte[] buf = new byte[Size];
            Utils.UInt32ToBytes(ref buf, 0, TimeStamp, TypeEndian.LITTLE_ENDIAN);
            Utils.UInt16ToBytes(ref buf, 4, RadioId, TypeEndian.LITTLE_ENDIAN);
            buf[6] = IdDispositivo;
            buf[7] = VersionePrincipale;
            buf[8] = VersioneRevisioni;
            return buf;
        }
    }
}
