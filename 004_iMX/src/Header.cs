using System;

namespace iMX
{
    /// <summary>
    /// Header of a programming file and identity of the panel it belongs to. The file header is
    /// 106 bytes: the identity block first, in the layout of the panel's positive reply (the one
    /// TempData.ReadOkResponse and the USB pod's control-panel header use), then the connection
    /// data, then zeros.
    /// <code>
    ///   0..1   (not used)           2  IdDispositivo        3  VersionePrincipale   4  VersioneRevisioni
    ///   5..6   InstalledOptions BE  7  InstalledTerminals   8..11 TerminalTypes BE  12 NumSirene
    ///  13..16  TerminalStarlight BE 17..22 MAC              23..34 UID              35 NumIplus
    ///  36..43  TipoSirene           44 (group pairing code)
    ///  45..48  TimeStamp LE         49 ConnectionType       50..53 IpConnection LE  54..55 PortConnection LE
    ///  56..57  RadioId LE           58..83 CheckPassword    84..105 zero
    /// </code>
    /// </summary>
    public class Header
    {
        public const int DIMENSIONE = 106;
        const int DIM_IDENTITA = 45;

        public byte IdDispositivo;
        public byte VersionePrincipale;
        public byte VersioneRevisioni;
        public UInt16 InstalledOptions;
        public byte InstalledTerminals;
        public UInt32 TerminalTypes;
        public byte NumSirene;
        public UInt32 TerminalStarlight;
        public byte[] UID = new byte[12];
        public byte NumIplus;
        public byte[] TipoSirene = new byte[8];

        /// <summary>day | month &lt;&lt; 8 | (year - 2000) &lt;&lt; 16</summary>
        public UInt32 TimeStamp;
        public byte ConnectionType;
        public UInt32 IpConnection;
        public UInt16 PortConnection;
        public UInt16 RadioId;
        public byte[] CheckPassword = new byte[26];

        /// <summary>
        /// Takes the identity from a positive reply or a pod header (offsets as in the layout
        /// above); the buffer must hold at least 45 bytes.
        /// </summary>
        public void ReadOkResponse(byte[] buf)
        {
            TempData t = new TempData();
            if (t.ReadOkResponse(buf) != ReturnRead.READ_OK)
                throw new ArgumentException("identity block shorter than " + DIM_IDENTITA + " bytes");
            IdDispositivo = t.OkResponse.imx_id;
            VersionePrincipale = t.OkResponse.versione_principale;
            VersioneRevisioni = t.OkResponse.versione_revisione;
            InstalledOptions = t.OkResponse.installedOptions;
            InstalledTerminals = t.OkResponse.installedTerminals;
            TerminalTypes = t.OkResponse.terminalTypes;
            NumSirene = t.OkResponse.installedSirens;
            TerminalStarlight = t.OkResponse.terminalStarlight;
            UID = t.OkResponse.UID;
            NumIplus = t.OkResponse.installedIplus;
            TipoSirene = t.OkResponse.sirenID;
        }

        internal void Read(byte[] buf)
        {
            ReadOkResponse(buf);
            TimeStamp = Utils.BytesToUInt32(buf, 45, TypeEndian.LITTLE_ENDIAN);
            ConnectionType = buf[49];
            IpConnection = Utils.BytesToUInt32(buf, 50, TypeEndian.LITTLE_ENDIAN);
            PortConnection = Utils.BytesToUInt16(buf, 54, TypeEndian.LITTLE_ENDIAN);
            RadioId = Utils.BytesToUInt16(buf, 56, TypeEndian.LITTLE_ENDIAN);
            Array.Copy(buf, 58, CheckPassword, 0, CheckPassword.Length);
        }

        internal byte[] GetData()
        {
            byte[] buf = new byte[DIMENSIONE];
            buf[2] = IdDispositivo;
            buf[3] = VersionePrincipale;
            buf[4] = VersioneRevisioni;
            Utils.UInt16ToBytes(ref buf, 5, InstalledOptions, TypeEndian.BIG_ENDIAN);
            buf[7] = InstalledTerminals;
            Utils.UInt32ToBytes(ref buf, 8, TerminalTypes, TypeEndian.BIG_ENDIAN);
            buf[12] = NumSirene;
            Utils.UInt32ToBytes(ref buf, 13, TerminalStarlight, TypeEndian.BIG_ENDIAN);
            Array.Copy(UID, 0, buf, 23, Math.Min(UID.Length, 12));
            buf[35] = NumIplus;
            Array.Copy(TipoSirene, 0, buf, 36, Math.Min(TipoSirene.Length, 8));
            Utils.UInt32ToBytes(ref buf, 45, TimeStamp, TypeEndian.LITTLE_ENDIAN);
            buf[49] = ConnectionType;
            Utils.UInt32ToBytes(ref buf, 50, IpConnection, TypeEndian.LITTLE_ENDIAN);
            Utils.UInt16ToBytes(ref buf, 54, PortConnection, TypeEndian.LITTLE_ENDIAN);
            Utils.UInt16ToBytes(ref buf, 56, RadioId, TypeEndian.LITTLE_ENDIAN);
            Array.Copy(CheckPassword, 0, buf, 58, Math.Min(CheckPassword.Length, 26));
            return buf;
        }
    }
}
