using System;

namespace TorvaVo
{
    /// <summary>
    /// What an RS-485 peripheral window offers RsDeviceController: the requests it raises (with
    /// RsInterfaceArgs) and the answers the host program hands back through the controller.
    /// </summary>
    public interface IRsDeviceDataTransport
    {
        event EventHandler RequestDeviceType;
        event EventHandler RequestDeviceProgramming;
        event EventHandler SetDeviceProgramming;
        /// <summary>
        /// Raised by "Sincronizza" with the caller's ClsInfoCanale entry as sender.
        /// </summary>
        event EventHandler SynchroDevice;
        /// <summary>
        /// The window's own Closed event: RsDeviceController drops the link when it fires.
        /// </summary>
        event EventHandler Closed;

        void SetDeviceInfo(ref byte[] buf);
        void SetBuffer(ref byte[] buf);
        byte[] GetBuffer();
        void CompleteOperation();
        void HandleError();
    }
}
