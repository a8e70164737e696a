using System;
using System.IO;
using System.Text;
using SoloLite;
using Xunit;

namespace Tests.Solo
{
    // Solo saves a programming as a .slt file (header + Solo Lite image) through SoloLite.Core and
    // opens it the same way: what is saved must come back field for field.
    public class SoloFileTests
    {
        [Fact]
        public void SltFile_SavedAndOpenedAgain_GivesTheSameFields()
        {
            Core saved = new Core();
            saved.head.RadioId = 23706;
            saved.head.ConnectionType = 4;
            saved.head.TimeStamp = (uint)(14 | (12 << 8) | (26 << 16));
            saved.head.CheckPassword = Encoding.ASCII.GetBytes("segreta".PadRight(26, '\0'));
            Programmazione p = saved.prog;
            Encoding.ASCII.GetBytes("Casa al mare".PadRight(48, '\0')).CopyTo(p.PrgNomeSistema, 0);
            p.PrgCanaleIndirizzo[79] = 0xBEEF;
            p.PrgCanaleDispositivo[3] = 13;
            p.PrgCanaleNomeC2[5, 15] = (byte)'Z';
            p.PrgLineaGruppi[3] = 0x81;
            p.PrgCodiceNumero[31] = 0xFF123456;
            p.PrgWlinkRepeaterPaths[15, 5] = 80;
            p.PrgEventoTimerSistema[55] = 0xFFFF;
            p.PrgLingua = 2;
            p.PrgWlinkProtocol = 0x1234;

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".slt");
            try
            {
                File.WriteAllBytes(path, saved.WriteProgrammingToFile());
                byte[] file = File.ReadAllBytes(path);
                // Solo compares bytes 106 to 16489 of two files for unsaved changes.
                Assert.Equal(106 + 16384, file.Length);

                Core opened = new Core();
                opened.ReadProgrammingFromFile(file);

                Assert.Equal(23706, opened.head.RadioId);
                Assert.Equal(4, opened.head.ConnectionType);
                Assert.Equal(saved.head.TimeStamp, opened.head.TimeStamp);
                Assert.Equal(saved.head.CheckPassword, opened.head.CheckPassword);
                Assert.Equal(p.PrgNomeSistema, opened.prog.PrgNomeSistema);
                Assert.Equal(0xBEEF, opened.prog.PrgCanaleIndirizzo[79]);
                Assert.Equal(13, opened.prog.PrgCanaleDispositivo[3]);
                Assert.Equal((byte)'Z', opened.prog.PrgCanaleNomeC2[5, 15]);
                Assert.Equal(0x81, opened.prog.PrgLineaGruppi[3]);
                Assert.Equal(0xFF123456u, opened.prog.PrgCodiceNumero[31]);
                Assert.Equal(80, opened.prog.PrgWlinkRepeaterPaths[15, 5]);
                Assert.Equal(0xFFFF, opened.prog.PrgEventoTimerSistema[55]);
                Assert.Equal(2, opened.prog.PrgLingua);
                Assert.Equal(0x1234, opened.prog.PrgWlinkProtocol);
                Assert.Equal(p.GetData(), opened.prog.GetData());
            }
            finally
            {
                File.Delete(path);
            }
        }

        // The start and "Nuovo" load default.slt: it is the program's own save of an empty
        // programming, so it opens into one: every user code free and no timer event set.
        [Fact]
        public void DefaultSlt_IsTheSaveOfAnEmptyProgramming()
        {
            byte[] file = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "default.slt"));
            Assert.Equal(new Core().WriteProgrammingToFile(), file);

            Core opened = new Core();
            opened.ReadProgrammingFromFile(file);
            Assert.All(opened.prog.PrgCodiceNumero, c => Assert.Equal(0xFFFFFFFF, c));
            Assert.All(opened.prog.PrgEventoTimerSistema, t => Assert.Equal(0xFFFF, t));
        }
    }
}
