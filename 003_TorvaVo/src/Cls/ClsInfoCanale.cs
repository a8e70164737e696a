/*
 * Holds the data of one channel as plain settable properties. Programming is null on a new
 * instance; calling ClsInfoCentrale gives it a fresh 256-byte buffer and replaces any earlier one.
 */
using System;

namespace TorvaVo.Cls
{
    public class ClsInfoCanale
    {
        public int Index { get; set; }
        public byte DeviceType { get; set; }
        /// <summary>
        /// Set by the host program from its own channel names.
        /// </summary>
        public string Name { get; set; }
        public ushort Address { get; set; }
        public byte Serial { get; set; }
        public byte[] Programming { get; set; }
        public byte ProgrammingState { get; set; }
        public byte[] DetectorInfo { get; set; }
        public ushort RadioIdInUse { get; set; }
        public bool IsNewDetector { get; set; }

        public void ClsInfoCentrale()
        {
            Programming = new byte[256];
        }
    }

}
