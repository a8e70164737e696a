/*
 * Checks that RsDeviceController relays a window's events to its static host events and hands the
 * host's answers back to the window. It also checks that closing the window detaches it. The
 * static handlers survive between tests, so each test removes its own in a finally block.
 */
using System;
using TorvaVo;
using TorvaVo.Cls;
using Xunit;

namespace Tests.TorvaVo
{
    // An RS-485 window talks to the host program only through RsDeviceController.
    public class RsDeviceControllerTests
    {
        // Stands for an RS window: raises what the window raises, keeps what the host hands back.
        private class RsWindow : IRsDeviceDataTransport
        {
            public event EventHandler RequestDeviceType;
            public event EventHandler RequestDeviceProgramming;
            public event EventHandler SetDeviceProgramming;
            public event EventHandler SynchroDevice;
            public event EventHandler Closed;
            public byte[] Info;
            /// <summary>
            /// Sends the address minus one in auxData, so address 5 travels as 4.
            /// </summary>
            public void AskType(byte address) => RequestDeviceType?.Invoke(this, new RsInterfaceArgs { auxData = new[] { (byte)(address - 1) } });
            public void Sincronizza(ClsInfoCanale entry) => SynchroDevice?.Invoke(entry, EventArgs.Empty);
            public void Close() => Closed?.Invoke(this, EventArgs.Empty);
            /// <summary>
            /// Keeps the buffer the controller hands over so the test can compare it.
            /// </summary>
            public void SetDeviceInfo(ref byte[] buf) => Info = buf;
            public void SetBuffer(ref byte[] buf) { }
            public byte[] GetBuffer() => null;
            public void CompleteOperation() { }
            public void HandleError() { }
        }

        [Fact]
        public void ReadRequest_ReachesTheHostAndItsAnswerReachesTheWindow()
        {
            var frm = new RsWindow();
            // Acts as the host: it answers the type request at once, passing the controller a
            // buffer that ends with the received auxData byte.
            EventHandler host = (s, e) => RsDeviceController.SetDeviceInfo(new byte[] { 0x25, 1, ((RsInterfaceArgs)e).auxData[0] });
            RsDeviceController.AskForDeviceType += host;
            try
            {
                RsDeviceController.SetInterface(frm);
                frm.AskType(5);
                Assert.Equal(new byte[] { 0x25, 1, 4 }, frm.Info);
            }
            finally
            {
                RsDeviceController.AskForDeviceType -= host;
                frm.Close();
            }
        }

        [Fact]
        public void Sincronizza_ReachesTheHostUntilTheWindowCloses()
        {
            var frm = new RsWindow();
            var entry = new ClsInfoCanale { Index = 3, DeviceType = 0x25, Address = 5 };
            object got = null;
            EventHandler host = (s, e) => got = s;
            RsDeviceController.SincronizzaDevice += host;
            try
            {
                // The window has to be registered before its events reach the host.
                RsDeviceController.SetInterface(frm);
                frm.Sincronizza(entry);
                Assert.Same(entry, got);

                // Closing raises Closed, after which the controller holds no window and a later
                // Sincronizza no longer reaches the host.
                frm.Close();
                Assert.Null(RsDeviceController.RsFormInterface);
                got = null;
                frm.Sincronizza(entry);
                Assert.Null(got);
            }
            finally
            {
                RsDeviceController.SincronizzaDevice -= host;
            }
        }
    }
}
