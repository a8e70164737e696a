/*
 * Tests static helpers of ImxGate's ClsApplication, which all read and write the static
 * ClsApplication.Centrale; the constructor replaces it with a new Core so each test starts from
 * its defaults. The collection attribute keeps these tests from running alongside others that
 * share the same collection name. The tests cover text and number conversions, installed-option
 * bits, free-slot searches, event text, and a programming file written with WriteProgrammingToFile
 * and read back with ReadProgrammingFromFile.
 */
using System;
using System.IO;
using ImxGate.Cls;
using iMX;
using Xunit;

namespace Tests.ImxGate
{
    /// <summary>
    /// The ClsApplication rules the programming pages rest on, and the programming file job, run on
    /// ClsApplication.Centrale as the program uses it (a fresh Core for each test).
    /// </summary>
    [Collection("ImxGate.Centrale")]
    public class ClsApplicationTests
    {
        public ClsApplicationTests()
        {
            // The static is replaced here because names, codes and channels set by an earlier test
            // would otherwise carry over.
            ClsApplication.Centrale = new Core();
        }

        [Fact]
        public void UidAndIpStrings()
        {
            // Each of the twelve bytes is printed in decimal and the bytes are joined by dots, 255
            // included.
            ClsApplication.Centrale.head.UID = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 255 };
            Assert.Equal("1.2.3.4.5.6.7.8.9.10.11.255", ClsApplication.GetUidString());

            // A valid dotted quad round-trips. Three parts, or a part above 255, give 0.
            uint ip = ClsApplication.GetIpValue("192.168.1.60");
            Assert.Equal("192.168.1.60", ClsApplication.GetIpString(ip));
            Assert.Equal(0u, ClsApplication.GetIpValue("192.168.1"));
            Assert.Equal(0u, ClsApplication.GetIpValue("192.168.1.300"));
        }

        // The pages check typed numbers with it: a decimal or an over-long number is refused.
        [Fact]
        public void TypedValueMustBeAnIntegerInItsBounds()
        {
            // Both bounds are inclusive: 80 passes with a maximum of 80.
            Assert.True(ClsApplication.CheckValueLimits("80", 16, 80));
            Assert.False(ClsApplication.CheckValueLimits("1.5", 0, 100));
            Assert.False(ClsApplication.CheckValueLimits("99999999999", 0, 65535));
        }

        [Fact]
        public void InstalledOptionBits()
        {
            // With no option bits set, each query shows a dash.
            Assert.Equal("-", ClsApplication.GetRfPortSlot1());
            Assert.Equal("-", ClsApplication.GetMulticonnectPresente());
            ClsApplication.Centrale.head.InstalledOptions = 0x0004 | 0x0008 | 0x0010 | 0x0002 | 0x0080;
            Assert.Equal("Rf 8", ClsApplication.GetRfPortSlot1());
            Assert.Equal("Rf 4", ClsApplication.GetRfPortSlot2());
            Assert.Equal("2G", ClsApplication.GetMulticonnectPresente());
            Assert.Equal("Si", ClsApplication.GetTelcomPresente());
            Assert.Equal("-", ClsApplication.GetWifiPresente());
            // The bits behind 2G are still set, yet adding these two turns the result to 4G and
            // turns Wi-Fi on.
            ClsApplication.Centrale.head.InstalledOptions |= 0x1000 | 0x0200;
            Assert.Equal("4G", ClsApplication.GetMulticonnectPresente());
            Assert.Equal("Si", ClsApplication.GetWifiPresente());
        }

        [Fact]
        public void FreeChannelSkipsIplusInputsAndEndsAtTheLimit()
        {
            Core c = ClsApplication.Centrale;
            // With NumIplus 2 the first channel offered is 20. A non-zero PrgCanaleDispositivo
            // marks a channel as taken.
            c.head.NumIplus = 2;
            Assert.Equal(20, ClsApplication.GetIndexCanaleLibero());
            c.prog.PrgCanaleDispositivo[20] = 5;
            Assert.Equal(21, ClsApplication.GetIndexCanaleLibero());
            for (int i = 20; i < c.MaxCanali; i++)
                c.prog.PrgCanaleDispositivo[i] = 5;
            // Without an argument the search stops at MaxCanali. With a limit of 50, the cleared
            // channel 30 is found.
            Assert.Equal(-1, ClsApplication.GetIndexCanaleLibero());
            Assert.Equal(-1, ClsApplication.GetIndexCanaleLibero(c.MaxCanali));
            c.prog.PrgCanaleDispositivo[30] = 0;
            Assert.Equal(30, ClsApplication.GetIndexCanaleLibero(50));
        }

        [Fact]
        public void FreeUserCodeAndCodeLookup()
        {
            Core c = ClsApplication.Centrale;
            // 0xFFFFFFFF marks a free user slot.
            for (int i = 0; i < c.MaxUtenti; i++)
                c.prog.PrgCodiceNumero[i] = 0xFFFFFFFF;
            Assert.Equal(0, ClsApplication.GetIndexCodiceLibero());

            // Digits become hex nibbles, right-aligned and filled with 0xF: 1234 gives 0xFFFF1234.
            uint code = ClsApplication.GetCodiceFromString("1234");
            Assert.Equal(0xFFFF1234u, code);
            c.prog.PrgCodiceNumero[0] = code;
            Assert.True(ClsApplication.CodicePresente(code));
            Assert.False(ClsApplication.CodicePresente(ClsApplication.GetCodiceFromString("4321")));
            Assert.Equal(1, ClsApplication.GetIndexCodiceLibero());

            // Slots hold 0 to MaxUtenti-1 and none holds 0xFFFFFFFF, so even the 0 in slot 0
            // counts as taken and the result is -1.
            for (int i = 0; i < c.MaxUtenti; i++)
                c.prog.PrgCodiceNumero[i] = (uint)i;
            Assert.Equal(-1, ClsApplication.GetIndexCodiceLibero());
        }

        [Fact]
        public void LineNameAtTheLineLimitIsItsNumber()
        {
            // The name is stored padded to 32 characters and read back without padding. An index
            // equal to MaxLineeFilari is shown as its number.
            ClsApplication.SetLineName(0, ClsApplication.AdjustStringLength("Ingresso", 32));
            Assert.Equal("Ingresso", ClsApplication.GetLineaName(0));
            int max = ClsApplication.Centrale.MaxLineeFilari;
            Assert.Equal(max.ToString(), ClsApplication.GetLineaName(max));
        }

        [Fact]
        public void RemOutputsAndWlinkLettersNameEachValueOnce()
        {
            // Bit n prints at position n as the hex digit of n, lowest bit first. 0x0400 sets bit
            // 10 and shows A. 0x8803 sets bits 0, 1, 11 and 15, which show 0, 1, B and F.
            Assert.Equal("----------A-----", ClsApplication.GetUsciteRemString(0x0400));
            Assert.Equal("01---------B---F", ClsApplication.GetUsciteRemString(0x8803));
            Assert.Equal("Y - ", ClsApplication.WlinkLetter[24]);
            // The letters must give 26 distinct strings, so no two entries repeat.
            Assert.Equal(26, new System.Collections.Generic.HashSet<string>(ClsApplication.WlinkLetter).Count);
        }

        [Fact]
        public void ContactRearmEventsNameTheirContact()
        {
            ClsApplication.SetChannelName(0, ClsApplication.AdjustStringLength("Porta", 32));
            // Codes 154 and 155 name contacts C1 and C2 in the event text.
            Assert.Contains("Contatto C1", ClsApplication.setiMXEventStringWithEventCode(154, 0).eventString);
            Assert.Contains("Contatto C2", ClsApplication.setiMXEventStringWithEventCode(155, 0).eventString);
        }

        /// <summary>Save as MainWindow.MnSalva does, open as MnApri does, into a fresh Core.</summary>
        [Fact]
        public void SavedProgrammingOpensWithTheSameFields()
        {
            Core c = ClsApplication.Centrale;
            c.head.IdDispositivo = 2;
            // Three byte values are packed low byte first, giving 0x1A0C0E.
            c.head.TimeStamp = (uint)(14 << 0 | 12 << 8 | 26 << 16);
            ClsApplication.SetChannelName(3, ClsApplication.AdjustStringLength("Finestra cucina", 32));
            ClsApplication.SetGroupName(1, ClsApplication.AdjustStringLength("Notte", 32));
            ClsApplication.SetIplusName(0, "Iplus garage");
            c.prog.PrgCanaleIndirizzo[3] = 4321;
            c.prog.PrgWlinkSiteCode = ClsApplication.WlinkCodes[24];
            c.prog.PrgWlinkProtocol = 0x41;
            c.prog.PrgServiceTimeout = 365;
            c.prog.PrgSmtpPort = 587;
            c.prog.PrgLingua = 2;
            string path = Path.Combine(Path.GetTempPath(), "imxgate-" + Guid.NewGuid() + ".imx");
            try
            {
                File.WriteAllBytes(path, c.WriteProgrammingToFile());

                // The static is replaced by a fresh Core before the read, so every value checked
                // must come from the file's bytes.
                ClsApplication.Centrale = new Core();
                ClsApplication.Centrale.ReadProgrammingFromFile(File.ReadAllBytes(path));
                Core r = ClsApplication.Centrale;
                Assert.Equal(2, r.head.IdDispositivo);
                Assert.Equal(c.head.TimeStamp, r.head.TimeStamp);
                // StartsWith is used because names come back padded to their slot length.
                Assert.StartsWith("Finestra cucina", ClsApplication.GetChannelName(3));
                Assert.StartsWith("Notte", ClsApplication.GetGroupName(1));
                Assert.StartsWith("Iplus garage", ClsApplication.GetIplusName(0));
                Assert.Equal(4321, r.prog.PrgCanaleIndirizzo[3]);
                Assert.Equal(ClsApplication.WlinkCodes[24], r.prog.PrgWlinkSiteCode);
                Assert.Equal(0x41, r.prog.PrgWlinkProtocol);
                Assert.Equal(365, r.prog.PrgServiceTimeout);
                Assert.Equal(587, r.prog.PrgSmtpPort);
                Assert.Equal(2, r.prog.PrgLingua);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// default.imx / default.gte, which the start and "New" load, are an empty programming as
        /// Core.WriteProgrammingToFile writes it (iMX and Gate X2 model ids), with no date, so the
        /// start shows the first-connection view, every user code free (so "Aggiungi" finds a
        /// slot) and no timer event set.
        /// </summary>
        [Theory]
        [InlineData("default.imx", 2)]
        [InlineData("default.gte", 123)]
        public void DefaultFilesAreAnEmptyProgramming(string name, byte id)
        {
            Core empty = new Core();
            empty.head.IdDispositivo = id;
            // IMXGATE_WRITE_DEFAULTS=<005_ImxGate folder> writes the files there (after a change
            // of the file layout) instead of checking them.
            string dir = Environment.GetEnvironmentVariable("IMXGATE_WRITE_DEFAULTS");
            // When the variable is set, the test only writes the files and returns without
            // checking anything.
            if (dir != null)
            {
                File.WriteAllBytes(Path.Combine(dir, name), empty.WriteProgrammingToFile());
                return;
            }
            // The files come from the test output folder. Their bytes must equal what a fresh Core
            // writes, so any change to the file layout fails here until the files are written
            // again.
            byte[] file = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, name));
            Assert.Equal(empty.WriteProgrammingToFile(), file);

            // Reading the file must give the model id, a zero timestamp, a free first user slot
            // and 0xFFFF in every system timer event.
            ClsApplication.Centrale.ReadProgrammingFromFile(file);
            Assert.Equal(id, ClsApplication.Centrale.head.IdDispositivo);
            Assert.Equal(0u, ClsApplication.Centrale.head.TimeStamp);
            Assert.Equal(0, ClsApplication.GetIndexCodiceLibero());
            Assert.All(ClsApplication.Centrale.prog.PrgEventoTimerSistema, t => Assert.Equal(0xFFFF, t));
        }
    }
}
