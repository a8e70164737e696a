using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using UsbPod;
using WlinkBridge;
using Xunit;
using ClsApplication = WlinkBridgeZENLELIX.Cls.ClsApplication;

namespace Tests.WlinkBridge
{
    // The Wlink Bridge program's jobs without its windows: the .wlb file, the programming through
    // the dongle, and the rules of the remote and channel pages. All share ClsApplication.Centrale
    // and the dongle stand-in, so they run one at a time.
    [Collection("UsbPod")]
    public class WlinkBridgeTests
    {
        [DllImport("AHid.dll")] private static extern void AHidSim_reset();
        [DllImport("AHid.dll")] private static extern void AHidSim_acceptLicence();
        [DllImport("AHid.dll")]
        private static extern void AHidSim_setPanel(int id, int rxtx, int model, byte[] image, int imageLen, int nTerm,
            uint visionMask, uint starMask, int nSir, byte[] sirenModels, string code);

        private static readonly FieldInfo[] Campi = typeof(Programmazione).GetFields().Where(f => !f.IsLiteral).ToArray();

        // Gives every field of the programming a value of its own, different from an empty one.
        private static void Riempi(Programmazione prog)
        {
            int n = 1;
            foreach (var f in Campi)
            {
                switch (f.GetValue(prog))
                {
                    case byte[] a: for (int i = 0; i < a.Length; i++) a[i] = (byte)(n++ | 1); break;
                    case ushort[] a: for (int i = 0; i < a.Length; i++) a[i] = (ushort)(n++ * 257); break;
                    case uint[] a: for (int i = 0; i < a.Length; i++) a[i] = (uint)(n++ * 16843009); break;
                    case byte[,] a: for (int i = 0; i < a.GetLength(0); i++) for (int j = 0; j < a.GetLength(1); j++) a[i, j] = (byte)(n++ | 1); break;
                    case byte _: f.SetValue(prog, (byte)(n++ | 1)); break;
                    case ushort _: f.SetValue(prog, (ushort)(n++ * 257)); break;
                    default: throw new InvalidOperationException(f.Name);
                }
            }
        }

        private static object Valore(FieldInfo f, Programmazione prog)
        {
            object v = f.GetValue(prog);
            return v is Array a ? a.Cast<object>().ToArray() : v;
        }

        private static void AssertStessiCampi(Programmazione atteso, Programmazione letto)
        {
            foreach (var f in Campi)
            {
                object a = Valore(f, atteso), b = Valore(f, letto);
                if (a is object[] x)
                    Assert.True(x.SequenceEqual((object[])b), f.Name);
                else
                    Assert.True(a.Equals(b), f.Name);
            }
        }

        // Subscribes what the main window subscribes at start, runs the command and waits for
        // its end: UsbPodCompletedCp, or UsbPodError, which fails the test.
        private static void Attendi(ClsUsbPod pod, Action comando)
        {
            var fine = new ManualResetEventSlim();
            bool errore = false;
            pod.UsbPodConnected += (s, e) => { };
            pod.UsbPodDisconnected += (s, e) => { };
            pod.UsbPodHeaderCp += (s, e) => { };
            pod.UsbPodProgress += (s, e) => { };
            pod.UsbPodCompletedDevice += (s, e) => { };
            pod.UsbPodCompletedResetCryptoSynchro += (s, e) => { };
            pod.UsbPodCompletedCp += (s, e) => fine.Set();
            pod.UsbPodError += (s, e) => { errore = true; fine.Set(); };
            comando();
            Assert.True(fine.Wait(TimeSpan.FromSeconds(60)), "no answer from the dongle");
            Assert.False(errore, "dongle error " + pod.UsbPodData.Error);
        }

        [Fact]
        public void WlbFileSavedAndOpenedGivesTheSameProgramming()
        {
            var salvato = new Core();
            Riempi(salvato.prog);
            salvato.head.TimeStamp = 15 | 3 << 8 | 24 << 16;
            salvato.head.RadioId = 23706;
            salvato.head.IdDispositivo = 33;
            salvato.head.VersionePrincipale = 2;
            salvato.head.VersioneRevisioni = 5;

            byte[] file = salvato.WriteProgrammingToFile();
            Assert.Equal(1129, file.Length);

            var aperto = new Core();
            aperto.ReadProgrammingFromFile(file);
            AssertStessiCampi(salvato.prog, aperto.prog);
            Assert.Equal((salvato.head.TimeStamp, salvato.head.RadioId, salvato.head.IdDispositivo, salvato.head.VersionePrincipale, salvato.head.VersioneRevisioni),
                (aperto.head.TimeStamp, aperto.head.RadioId, aperto.head.IdDispositivo, aperto.head.VersionePrincipale, aperto.head.VersioneRevisioni));

            // default.wlb, which "Nuovo" and the start load, is an empty programming as Core saves it.
            var vuoto = new Core();
            vuoto.ReadProgrammingFromFile(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "default.wlb")));
            AssertStessiCampi(new Programmazione(), vuoto.prog);
            Assert.Equal(0, vuoto.prog.CodiceNumero.Count(c => c != 0xFFFFFFFF));
        }

        [Fact]
        public void ProgrammingWrittenToTheBridgeThroughTheDongleIsReadBack()
        {
            AHidSim_reset();
            AHidSim_acceptLicence();
            ushort id = 11342;
            AHidSim_setPanel(id, 1, 33, new byte[Programmazione.ImageSize], Programmazione.ImageSize, 0, 0, 0, 0, null, "");

            // As "Scrivi programmazione" does.
            var scrittore = new Core();
            Riempi(scrittore.prog);
            scrittore.usbPod.numTxStream = 0;
            Attendi(scrittore.usbPod, () => scrittore.usbPod.ScritturaProgrammazioneWlink(id, ClsApplication.DeviceAdressed, scrittore.prog.GetData(), ClsApplication.DeviceType));

            // As "Leggi programmazione" and its completion handler do.
            var lettore = new Core();
            Attendi(lettore.usbPod, () => lettore.usbPod.LetturaProgrammazioneWlink(id, ClsApplication.DeviceAdressed, ClsApplication.DeviceType));
            Assert.Equal(0xA1, lettore.usbPod.UsbPodData.LastCommand);
            int length = 0;
            lettore.prog.ReadData(lettore.usbPod.UsbPodData.BufferReceived, ref length);
            AssertStessiCampi(scrittore.prog, lettore.prog);
        }

        [Fact]
        public void RemoteIsPresentOnlyWhenSomeSlotHoldsIt()
        {
            var prog = ClsApplication.Centrale.prog = new Programmazione();
            Assert.False(ClsApplication.RadiocomandoPresente(0x0007ABCD));

            // A remote learned again comes back with the same upper half and a new random id.
            prog.CodiceNumero[0] = 0x00011111;
            prog.CodiceNumero[7] = 0x0007ABCD;
            Assert.True(ClsApplication.RadiocomandoPresente(0x00071234));
            Assert.False(ClsApplication.RadiocomandoPresente(0x0002ABCD));
        }

        // The pages check typed numbers with it: a decimal or an over-long number is refused.
        [Fact]
        public void TypedValueMustBeAnIntegerInItsBounds()
        {
            Assert.True(ClsApplication.CheckValueLimits("80", 16, 80));
            Assert.False(ClsApplication.CheckValueLimits("1.5", 0, 100));
            Assert.False(ClsApplication.CheckValueLimits("99999999999", 0, 65535));
        }

        [Fact]
        public void ChannelResetClearsOnlyItsOwnNibbles()
        {
            var prog = ClsApplication.Centrale.prog = new Programmazione();
            // Channels 4 and 5 share byte 2: output 10 and 3, both with the "Porta" flag.
            prog.CanaleDispositivo[4] = prog.CanaleDispositivo[5] = 5;
            prog.CanaleIndirizzo[4] = 100;
            prog.CanaleIndirizzo[5] = 101;
            prog.UsciteCanali[2] = 0x3A;
            prog.FlagsCanali[2] = 0x11;
            // Byte 4 is channels 8 and 9: resetting channel 4 leaves it.
            prog.FlagsCanali[4] = 0x11;

            ClsApplication.ResetCanale(4);
            Assert.Equal(0, prog.CanaleDispositivo[4]);
            Assert.Equal(0, prog.CanaleIndirizzo[4]);
            Assert.Equal(0x30, prog.UsciteCanali[2]);
            Assert.Equal(0x10, prog.FlagsCanali[2]);
            Assert.Equal(0x11, prog.FlagsCanali[4]);

            ClsApplication.ResetCanale(5);
            Assert.Equal(0, prog.CanaleIndirizzo[5]);
            Assert.Equal(0, prog.UsciteCanali[2]);
            Assert.Equal(0, prog.FlagsCanali[2]);
        }
    }
}
