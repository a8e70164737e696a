using System;
using iMX;

namespace WlinkBridge
{
    /// <summary>
    /// The Wlink Bridge as the program holds it: the file header, the programming image, the
    /// CryptoTwin synchronisation words learned since the last reset, and the dongle driver that
    /// reaches the device over the Wlink radio. A .wlb file is the header followed by the image,
    /// FileSize (1129) bytes in all.
    /// </summary>
    public class Core
    {
        public const int FileSize = Header.Size + Programmazione.ImageSize;

        // Capacity of the device: 80 detector channels, 32 CryptoTwin remotes, 16 Wlink sirens
        // and 6 Wlink extenders (the columns of WlinkRepeaterPaths).
        public int MaxCanali = 80;
        public int MaxTelecomandi = 32;
        public int MaxSireneWlink = 16;
        public int MaxExtenderWlink = 6;

        public Header head = new Header();
        public Programmazione prog = new Programmazione();
        // One per remote slot: the word learned by FastSync, still to be sent (newSynchro).
        public CryptoSynchro[] cryptoSynchro = new CryptoSynchro[32];
        public UsbPod.ClsUsbPod usbPod = new UsbPod.ClsUsbPod();

        /// <summary>
        /// Reads a whole .wlb file: the header into head, then the image into prog. The file must
        /// hold FileSize bytes: the start pads default.wlb to that length.
        /// </summary>
        public void ReadProgrammingFromFile(byte[] file)
        {
            int offset = 0;
            head.ReadData(file, ref offset);
            prog.ReadData(file, ref offset);
        }

        /// <summary>
        /// The inverse of ReadProgrammingFromFile: FileSize bytes, header first.
        /// </summary>
        public byte[] WriteProgrammingToFile()
        {
            byte[] file = new byte[FileSize];
            head.GetData().CopyTo(file, 0);
            prog.GetData().CopyTo(file, Header.Size);
            return file;
        }
    }
}
