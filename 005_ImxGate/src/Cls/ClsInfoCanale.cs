using System;
using static ImxGate.Cls.ClsApplication;

namespace ImxGate.Cls
{
    public class ClsInfoCanale
    {
        public int Index { get; set; }
        public byte DeviceType { get; set; }
        /// <summary>
        /// Computed from Index on every read; it has no setter and stores nothing.
        /// </summary>
        public string Name { get => ClsApplication.GetChannelName(Index); }
        public ushort Address { get; set; }
        public byte Serial { get; set; }
        public byte[] Programming { get; set; }
        public byte ProgrammingState { get; set; }

        /// <summary>
        /// Allocates the 256-byte Programming buffer; until this is called, Programming stays null.
        /// </summary>
        public void ClsInfoCentrale()
        {
            Programming = new byte[256];
        }
    }

}
