/*
 * Runs ClsUsbPod against the simulation functions exported by AHid.dll. Each test resets the
 * simulation, places a device, panel or tag in it, starts the library and issues one request at a
 * time. Every recorded completion or error event is queued as a name and a UsbPodCmdData, and Next
 * takes them in order, so each request's answer is read before the next request is sent. Start
 * needs the licence accepted in the simulation first, and Dispose stops the library after each
 * test.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using UsbPod;
using Xunit;
using static UsbPod.ClsUsbPod;

namespace Tests.UsbPod
{
    // The dongle stand-in (stubs/AHid) holds one simulated radio world per process: these tests run
    // one at a time.
    [CollectionDefinition("UsbPod", DisableParallelization = true)]
    public class UsbPodCollection { }

    [Collection("UsbPod")]
    public class ClsUsbPodTests : IDisposable
    {
        /// <summary>
        /// These are the setup entry points of the simulation. They act on the process-wide state
        /// that the constructor's reset clears.
        /// </summary>
        [DllImport("AHid.dll")] static extern void AHidSim_reset();
        [DllImport("AHid.dll")] static extern void AHidSim_acceptLicence();
        [DllImport("AHid.dll")] static extern void AHidSim_addDevice(int family, int type, byte[] prog, int len);
        /// <summary>
        /// Takes, in this order: the panel id, an rxtx value, a model, the programming image with
        /// its length, a terminal count with two masks, a siren count with siren models, and the
        /// wired code.
        /// </summary>
        [DllImport("AHid.dll")] static extern void AHidSim_setPanel(int id, int rxtx, int model, byte[] image, int imageLen, int nTerm,
            uint visionMask, uint starMask, int nSir, byte[] sirenModels, string code);
        [DllImport("AHid.dll")] static extern void AHidSim_presentTag(uint tag);

        /// <summary>
        /// Device type codes: addDevice registers them, and reads report them back in
        /// TipoPeriferica.
        /// </summary>
        const byte MISTRAL_WLINK = 5, REM_2M_WLINK = 75;

        readonly ClsUsbPod pod;
        readonly BlockingCollection<(string Name, UsbPodCmdData Data)> events = new BlockingCollection<(string, UsbPodCmdData)>();

        public ClsUsbPodTests()
        {
            // Reset comes first so that nothing placed by an earlier test is still in the
            // simulation when the pod is built.
            AHidSim_reset();
            pod = new ClsUsbPod();
            // What the programs subscribe (the class raises most events with no null check); the
            // peripheral windows (003) leave the device header event unsubscribed.
            pod.UsbPodConnected += (s, e) => { };
            pod.UsbPodDisconnected += (s, e) => { };
            pod.UsbPodProgress += (s, e) => { };
            pod.UsbPodHeaderCp += (s, e) => { };
            // Only these handlers record, and their sender decides which data is queued.
            pod.UsbPodError += (s, e) => Record("Error", s);
            pod.UsbPodCompletedCp += (s, e) => Record("CompletedCp", s);
            pod.UsbPodCompletedDevice += (s, e) => Record("CompletedDevice", s);
            pod.FastSyncCompleted += (s, e) => Record("FastSyncCompleted", s);
            pod.FastSyncError += (s, e) => Record("FastSyncError", s);
            pod.UsbPodProxyCompleted += (s, e) => Record("ProxyCompleted", s);
            pod.UsbPodProxyError += (s, e) => Record("ProxyError", s);
            pod.UsbPodWiredCodice += (s, e) => Record("WiredCodice", s);
            pod.UsbPodWiredProgrammingRead += (s, e) => Record("WiredProgrammingRead", s);
            pod.UsbPodCompletedResetCryptoSynchro += (s, e) => Record("CompletedResetCryptoSynchro", s);
        }

        /// <summary>
        /// Stopping the library ends each test, so the next test starts it afresh.
        /// </summary>
        public void Dispose() => pod.StopUsbPodLibrary();

        /// <summary>
        /// Events whose sender is not a UsbPodCmdData fall back to the pod's UsbPodData property.
        /// </summary>
        void Record(string name, object sender) =>
            events.Add((name, sender is UsbPodCmdData d ? d : pod.UsbPodData));

        (string Name, UsbPodCmdData Data) Next()
        {
            // Waits up to 60 s; a request that raises no recorded event fails the test here.
            Assert.True(events.TryTake(out var ev, TimeSpan.FromSeconds(60)), "no answer from ClsUsbPod");
            return ev;
        }

        /// <summary>
        /// Fills len bytes with i * 7 + 3 truncated to a byte, then writes both ids little-endian
        /// over bytes 0 to 3. For example, systemId 0x1234 gives bytes 0x34, 0x12.
        /// </summary>
        static byte[] Programming(ushort systemId, ushort deviceId, int len = 48)
        {
            var prog = Enumerable.Range(0, len).Select(i => (byte)(i * 7 + 3)).ToArray();
            prog[0] = (byte)systemId; prog[1] = (byte)(systemId >> 8);
            prog[2] = (byte)deviceId; prog[3] = (byte)(deviceId >> 8);
            return prog;
        }

        /// <summary>
        /// Without the licence accepted, the pod does not connect, as the licence test shows.
        /// </summary>
        void Start()
        {
            AHidSim_acceptLicence();
            pod.StartUsbPodLibrary();
            Assert.True(pod.Connected);
        }

        [Fact]
        public void LicenceRefused_StartFailsAndNoDeviceIsRead()
        {
            // No licence is accepted here, so the library starts unconnected. The read still ends
            // with a CompletedDevice event carrying DEVICE_NOT_READ and no buffer.
            AHidSim_addDevice((int)UsbPodDeviceAddressed.DETECTOR_ADDRESSED, MISTRAL_WLINK, Programming(0x1234, 0x0101), 48);
            pod.StartUsbPodLibrary();
            Assert.False(pod.Connected);

            pod.LetturaDispositivoWlink(0x1234, UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
            var ev = Next();
            Assert.Equal("CompletedDevice", ev.Name);
            Assert.Equal((byte)EnumUsbPodError.DEVICE_NOT_READ, ev.Data.Error);
            Assert.Null(ev.Data.BufferReceived);
        }

        [Fact]
        public void Device_ReadWriteBackAndReadTheChange()
        {
            var prog = Programming(0x1234, 0x0101);
            AHidSim_addDevice((int)UsbPodDeviceAddressed.DETECTOR_ADDRESSED, MISTRAL_WLINK, prog, prog.Length);
            Start();

            pod.LetturaDispositivoWlink(0x1234, UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
            var read = Next();
            Assert.Equal((byte)EnumUsbPodError.NO_ERR, read.Data.Error);
            Assert.Equal((byte)UsbPodCommands.CMD_WLINK_READ_CONFIGURATION, read.Data.LastCommand);
            Assert.Equal(MISTRAL_WLINK, read.Data.TipoPeriferica);
            Assert.Equal(prog, read.Data.BufferReceived);

            // The received buffer itself is edited and sent back, so only byte 10 differs from
            // what was read.
            var changed = read.Data.BufferReceived;
            changed[10] = 0x5A;
            pod.ProgrammazioneDispositivoWlink(0x1234, UsbPodDeviceAddressed.DETECTOR_ADDRESSED, changed);
            var write = Next();
            Assert.Equal((byte)EnumUsbPodError.NO_ERR, write.Data.Error);
            Assert.Equal((byte)UsbPodCommands.CMD_WLINK_WRITE_CONFIGURATION, write.Data.LastCommand);

            pod.LetturaDispositivoWlink(0x1234, UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
            // The simulation keeps the written programming, so the next read returns the changed
            // byte.
            Assert.Equal(0x5A, Next().Data.BufferReceived[10]);
        }

        [Fact]
        public void Device_ResetCounters_HeaderCountsFromZero()
        {
            var prog = Programming(0x1234, 0x0101);
            AHidSim_addDevice((int)UsbPodDeviceAddressed.SIREN_ADDRESSED, 0x0D, prog, prog.Length);
            Start();
            pod.LetturaDispositivoWlink(0x1234, UsbPodDeviceAddressed.SIREN_ADDRESSED, false);
            // Takes the first read's answer so that the reset's answer is next in the queue.
            Next();

            pod.ResetCounterDispositivoWlink(0x1234, UsbPodDeviceAddressed.SIREN_ADDRESSED);
            var reset = Next();
            Assert.Equal((byte)EnumUsbPodError.NO_ERR, reset.Data.Error);
            Assert.Equal((byte)UsbPodCommands.CMD_WLINK_RESET_COUNTER, reset.Data.LastCommand);

            // Header bytes 16..19: the requests the device took since the reset (this read's 0xA1).
            pod.LetturaDispositivoWlink(0x1234, UsbPodDeviceAddressed.SIREN_ADDRESSED, false);
            Assert.Equal(1, BitConverter.ToInt32(Next().Data.CommunicationHeader, 16));
        }

        [Fact]
        public void Panel_ClockWrittenThenRead()
        {
            AHidSim_setPanel(6795, 1, 1, new byte[16384], 16384, 0, 0, 0, 0, null, "");
            Start();

            pod.WriteRtcWlink(6795, UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, new byte[] { 10, 20, 30, 14, 12, 26 });
            var write = Next();
            Assert.Equal((byte)EnumUsbPodError.NO_ERR, write.Data.Error);
            Assert.Equal((byte)UsbPodCommands.CMD_WLINK_WRITE_RTC, write.Data.LastCommand);

            pod.ReadRtcWlink(6795, UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED);
            var read = Next();
            Assert.Equal((byte)UsbPodCommands.CMD_WLINK_READ_RTC, read.Data.LastCommand);
            // The read answer carries the first three written bytes at offsets 5 to 7 and the last
            // three at 9 to 11.
            Assert.Equal(new byte[] { 10, 20, 30 }, read.Data.BufferReceived.Skip(5).Take(3));
            Assert.Equal(new byte[] { 14, 12, 26 }, read.Data.BufferReceived.Skip(9).Take(3));
        }

        [Fact]
        public void Unit_CryptoSynchroReset_Completes()
        {
            AHidSim_setPanel(3348, 1, 33, new byte[1129], 1129, 0, 0, 0, 0, null, "");
            Start();

            // Given a zeroed 160-byte buffer, the reset only has to raise its completion event.
            pod.ResetCryptoSynchroWlink(3348, UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, UsbPodDeviceType.RxTx, new byte[160]);
            Assert.Equal("CompletedResetCryptoSynchro", Next().Name);
        }

        [Fact]
        public void Unit_RxTxProgrammingWrittenThenRead()
        {
            AHidSim_setPanel(3348, 1, 33, new byte[1129], 1129, 0, 0, 0, 0, null, "");
            Start();
            var prog = Programming(3348, 0, 1129);

            pod.ScritturaProgrammazioneWlink(3348, UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, prog, UsbPodDeviceType.RxTx);
            var write = Next();
            Assert.Equal("CompletedCp", write.Name);

            pod.LetturaProgrammazioneWlink(3348, UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, UsbPodDeviceType.RxTx);
            var read = Next();
            Assert.Equal("CompletedCp", read.Name);
            // The answer is 16,384 bytes although 1,129 were written, so only the written length
            // is compared.
            Assert.Equal(16384, read.Data.BufferReceived.Length);
            Assert.Equal(prog, read.Data.BufferReceived.Take(prog.Length));
        }

        [Fact]
        public void Panel_WiredCodeThenProgrammingRead()
        {
            var image = Enumerable.Range(0, 16384).Select(i => (byte)(i * 5)).ToArray();
            AHidSim_setPanel(6795, 0, 2, image, image.Length, 0, 0, 0, 0, null, "1234");
            Start();

            // A code the panel does not hold is answered with CodeRequestSuccess false rather than
            // with an error event.
            pod.InviaCodice("9999");
            var refused = Next();
            Assert.Equal("WiredCodice", refused.Name);
            Assert.False(refused.Data.CodeRequestSuccess);

            pod.InviaCodice("1234");
            Assert.True(Next().Data.CodeRequestSuccess);
            // The wired read is asked for only after the right code was accepted, and it returns
            // the whole image in Prog.
            pod.LetturaProgrammazioneWired();
            var read = Next();
            Assert.Equal("WiredProgrammingRead", read.Name);
            Assert.Equal(image, read.Data.Prog);
        }

        [Fact]
        public void Device_StopThenStart_RequestsStillComplete()
        {
            var prog = Programming(0x1234, 0x0101);
            AHidSim_addDevice((int)UsbPodDeviceAddressed.DETECTOR_ADDRESSED, MISTRAL_WLINK, prog, prog.Length);
            Start();
            // The licence is not accepted again before the second start, yet the later read
            // completes without error.
            pod.StopUsbPodLibrary();
            pod.StartUsbPodLibrary();

            pod.LetturaDispositivoWlink(0x1234, UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
            Assert.Equal((byte)EnumUsbPodError.NO_ERR, Next().Data.Error);
        }

        [Fact]
        public void Device_NotAnswering_ReadEndsWithDeviceNotRead()
        {
            // A siren at the id does not answer a request addressed to a detector.
            AHidSim_addDevice((int)UsbPodDeviceAddressed.SIREN_ADDRESSED, 0x0D, Programming(0x1234, 0x0101), 48);
            Start();

            // Called without the third argument, the read fails as CompletedDevice with no buffer,
            // and the test expects IdInUse to be 0xCCCC.
            pod.LetturaDispositivoWlink(0x1234, UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
            var ev = Next();
            Assert.Equal("CompletedDevice", ev.Name);
            Assert.Equal((byte)EnumUsbPodError.DEVICE_NOT_READ, ev.Data.Error);
            Assert.Null(ev.Data.BufferReceived);
            Assert.Equal(0xCCCC, ev.Data.IdInUse);
        }

        [Fact]
        public void Panel_ReadProgrammingWithTerminalAndSiren()
        {
            // The pattern differs across the 16,384 bytes, so the answer must match the image
            // position by position.
            var image = Enumerable.Range(0, 16384).Select(i => (byte)(i * 13 + i / 256)).ToArray();
            AHidSim_setPanel(6795, 0, 2, image, image.Length, 2, 0x1, 0x2, 1, new byte[8], "");
            Start();

            pod.LetturaProgrammazioneWlink(6795, UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, UsbPodDeviceType.CENTRAL_UNIT);
            var ev = Next();
            Assert.Equal("CompletedCp", ev.Name);
            Assert.Equal(image, ev.Data.BufferReceived);
            Assert.Equal(2, ev.Data.CommunicationHeader[2]);
            // Besides the panel image, the answer holds 2560 bytes of detector programming, one
            // buffer per terminal of 128 and 1024 bytes, and a single 32-byte siren buffer.
            Assert.Equal(2560, ev.Data.WlinkDetectorProg.Length);
            Assert.Equal(new[] { 128, 1024 }, ev.Data.TerminalProgr.Select(t => ((byte[])t).Length));
            Assert.Equal(32, ((byte[])ev.Data.SirenProgr.Single()).Length);
        }

        [Fact]
        public void FastSync_Detector_TakesTheSystemIdAndANewDeviceId()
        {
            AHidSim_addDevice((int)UsbPodDeviceAddressed.DETECTOR_ADDRESSED, MISTRAL_WLINK, Programming(0x1AAB, 0x0101), 48);
            Start();

            // The device starts at system id 0x1AAB and is moved to 0x2222.
            pod.FastSync(0x2222, EnumFastSyncType.FAST_SYNC_DETECTOR, false);
            var sync = Next();
            Assert.Equal("FastSyncCompleted", sync.Name);
            Assert.Equal(MISTRAL_WLINK, sync.Data.TipoPeriferica);

            // The device now answers at the new system id, with the new device id.
            pod.LetturaDispositivoWlink(0x2222, UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
            var read = Next().Data.BufferReceived;
            // Bytes 0 to 1 and 2 to 3 are read little-endian, as Programming wrote them. The
            // system id is now 0x2222, and the device id is the one FastSync reported.
            Assert.Equal(0x2222, read[0] | read[1] << 8);
            Assert.Equal(sync.Data.IdPeriferica, read[2] | read[3] << 8);
        }

        [Fact]
        public void FastSync_Rem_LearnsTheDomoticModule()
        {
            AHidSim_addDevice((int)UsbPodDeviceAddressed.DOMOTIC_ADDRESSED, REM_2M_WLINK, Programming(0x1AAB, 0x0101), 48);
            Start();

            pod.FastSync(0x2222, EnumFastSyncType.FAST_SYNC_REM);
            var sync = Next();
            Assert.Equal("FastSyncCompleted", sync.Name);
            Assert.Equal(REM_2M_WLINK, sync.Data.TipoPeriferica);
        }

        [Fact]
        public void Proxy_ReadsTheTag()
        {
            // The tag is presented before starting. Its value is then read from pod.UsbPodData
            // after ProxyCompleted, rather than from the event.
            AHidSim_presentTag(0xDEADBEEF);
            Start();

            pod.LetturaProxy();
            Assert.Equal("ProxyCompleted", Next().Name);
            Assert.Equal(0xDEADBEEFu, pod.UsbPodData.ProxyRead);
        }
    }
}
