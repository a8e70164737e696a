using System;
using iMX;

namespace WlinkBridge
{
    /// <summary>
    /// Programming of the Wlink Bridge, one field per item of the device's image of ImageSize
    /// bytes. ReadData and GetData walk the fields in the same order, little-endian; the bytes
    /// after the last field are written as zeros.
    /// </summary>
    public class Programmazione
    {
        public const int ImageSize = 1120;

        public UInt16 WlinkSiteCode = 6795;

        // Detector channels. Two channels share each byte of UsciteCanali and FlagsCanali:
        // channel C is byte C / 2, low nibble for an even C, high nibble for an odd one.
        public UInt16[] CanaleIndirizzo = new UInt16[80];
        public byte[] CanaleDispositivo = new byte[80];
        public byte[] UsciteCanali = new byte[40];
        public byte[] FlagsCanali = new byte[40];

        // CryptoTwin remotes (0xFFFFFFFF = empty slot) and the output each key drives.
        public UInt32[] CodiceNumero = new UInt32[32];
        public byte UscitaOn;
        public byte UscitaOff;
        public byte UscitaP1;
        public byte UscitaP2;
        public byte UscitaQuestion;
        public byte UscitaPanico;

        // Wlink sirens (type 0 = empty slot, address 512 = none) and the repeater paths.
        public UInt16[] WlinkSireneIndirizzo = new UInt16[16];
        public byte[] WlinkSireneTipo = new byte[16];
        public byte[] WlinkSirenePaths = new byte[16];
        public byte[] WlinkSireneFlags = new byte[16];
        public byte[,] WlinkRepeaterPaths = new byte[16, 6];

        // Outputs for the faults, supervision (bit 0 detectors, bit 1 sirens), monostable
        // outputs (bit n-1 = output n) and the output time.
        public byte UscitaSupervisione;
        public byte UscitaBatterie;
        public byte UscitaMascheramento;
        public byte UscitaTamper;
        public byte FlagsSupervisione;
        public byte TimeoutSupervisione;
        public UInt16 FlagsMonostableOutputs;
        public byte TempoUscite;

        /// <summary>
        /// An empty programming: no channel, remote or siren.
        /// </summary>
        public Programmazione()
        {
            for (int i = 0; i < 32; i++) CodiceNumero[i] = 0xFFFFFFFF;
            for (int i = 0; i < 16; i++) WlinkSireneIndirizzo[i] = 512;
        }

        /// <summary>
        /// Reads the image at offset and leaves offset after it (offset + ImageSize). A buffer
        /// too short for the fields throws IndexOutOfRangeException, with the fields before the
        /// end already read.
        /// </summary>
        public void ReadData(byte[] buf, ref int offset)
        {
            int idx = offset;

            WlinkSiteCode = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;

            for (int i = 0; i < 80; i++) { CanaleIndirizzo[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 80; i++) CanaleDispositivo[i] = buf[idx++];
            for (int i = 0; i < 40; i++) UsciteCanali[i] = buf[idx++];
            for (int i = 0; i < 40; i++) FlagsCanali[i] = buf[idx++];

            for (int i = 0; i < 32; i++) { CodiceNumero[i] = Utils.BytesToUInt32(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 4; }
            UscitaOn = buf[idx++];
            UscitaOff = buf[idx++];
            UscitaP1 = buf[idx++];
            UscitaP2 = buf[idx++];
            UscitaQuestion = buf[idx++];
            UscitaPanico = buf[idx++];

            for (int i = 0; i < 16; i++) { WlinkSireneIndirizzo[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 16; i++) WlinkSireneTipo[i] = buf[idx++];
            for (int i = 0; i < 16; i++) WlinkSirenePaths[i] = buf[idx++];
            for (int i = 0; i < 16; i++) WlinkSireneFlags[i] = buf[idx++];
            for (int i = 0; i < 16; i++)
                for (int j = 0; j < 6; j++) WlinkRepeaterPaths[i, j] = buf[idx++];

            UscitaSupervisione = buf[idx++];
            UscitaBatterie = buf[idx++];
            UscitaMascheramento = buf[idx++];
            UscitaTamper = buf[idx++];
            FlagsSupervisione = buf[idx++];
            TimeoutSupervisione = buf[idx++];
            FlagsMonostableOutputs = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
            TempoUscite = buf[idx++];

            offset += ImageSize;
        }

        /// <summary>
        /// Writes every field into a new image of ImageSize bytes, in ReadData's order, so
        /// ReadData(GetData()) restores the same values.
        /// </summary>
        public byte[] GetData()
        {
            byte[] buf = new byte[ImageSize];
            int idx = 0;

            Utils.UInt16ToBytes(ref buf, idx, WlinkSiteCode, TypeEndian.LITTLE_ENDIAN); idx += 2;

            for (int i = 0; i < 80; i++) { Utils.UInt16ToBytes(ref buf, idx, CanaleIndirizzo[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 80; i++) buf[idx++] = CanaleDispositivo[i];
            for (int i = 0; i < 40; i++) buf[idx++] = UsciteCanali[i];
            for (int i = 0; i < 40; i++) buf[idx++] = FlagsCanali[i];

            for (int i = 0; i < 32; i++) { Utils.UInt32ToBytes(ref buf, idx, CodiceNumero[i], TypeEndian.LITTLE_ENDIAN); idx += 4; }
            buf[idx++] = UscitaOn;
            buf[idx++] = UscitaOff;
            buf[idx++] = UscitaP1;
            buf[idx++] = UscitaP2;
            buf[idx++] = UscitaQuestion;
            buf[idx++] = UscitaPanico;

            for (int i = 0; i < 16; i++) { Utils.UInt16ToBytes(ref buf, idx, WlinkSireneIndirizzo[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 16; i++) buf[idx++] = WlinkSireneTipo[i];
            for (int i = 0; i < 16; i++) buf[idx++] = WlinkSirenePaths[i];
            for (int i = 0; i < 16; i++) buf[idx++] = WlinkSireneFlags[i];
            for (int i = 0; i < 16; i++)
                for (int j = 0; j < 6; j++) buf[idx++] = WlinkRepeaterPaths[i, j];

            buf[idx++] = UscitaSupervisione;
            buf[idx++] = UscitaBatterie;
            buf[idx++] = UscitaMascheramento;
            buf[idx++] = UscitaTamper;
            buf[idx++] = FlagsSupervisione;
            buf[idx++] = TimeoutSupervisione;
            Utils.UInt16ToBytes(ref buf, idx, FlagsMonostableOutputs, TypeEndian.LITTLE_ENDIAN); idx += 2;
            buf[idx++] = TempoUscite;

            return buf;
        }
    }
}
