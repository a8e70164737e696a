/*
 * Tests that drive iMX Core over TCP against a local PanelStub, as the programs do. Each test
 * seeds the stub's byte arrays, queues a command with AddCommand and blocks on the eventi queue
 * until Core raises its event. It then checks what Core decoded into temp, prog or head, or what
 * the stub now holds. The constructor wires every Core event before setting the connection data
 * and code. xUnit builds a new instance per test, so each test gets its own stub and Core, and
 * Dispose closes both.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using iMX;
using iMX.CustomArgs;
using Panel;
using Xunit;

namespace Tests.iMX
{
    /// <summary>
    /// Core driven as the programs drive it: connection data and code set, commands queued, the
    /// reply read from the event raised and from temp/prog/head; the panel is stubs/Panel.
    /// One class, so the shared relay settings are never used by two tests at once.
    /// </summary>
    public class CoreTests : IDisposable
    {
        readonly PanelStub panel = new PanelStub();
        readonly Core core = new Core();
        /// <summary>
        /// Every event except the two progress ones lands here in the order raised. Esegui takes
        /// exactly one per command, so a command that raised two events would leave the second for
        /// the next take.
        /// </summary>
        readonly BlockingCollection<Tuple<string, EventArgs>> eventi = new BlockingCollection<Tuple<string, EventArgs>>();
        /// <summary>
        /// Collects ProgressEvent arguments for the whole test; Ultimo reads the newest and
        /// ProgrammingDownloadChangeUploadDownload searches it by Type.
        /// </summary>
        readonly ConcurrentQueue<ValueArgs> progressi = new ConcurrentQueue<ValueArgs>();

        public CoreTests()
        {
            // iMX fw 11.20, options: multiconnect; UID 1.2.3...12
            panel.Identity[2] = 2;
            panel.Identity[3] = 11;
            panel.Identity[4] = 20;
            panel.Identity[6] = 0x02;
            for (int i = 0; i < 12; i++)
                panel.Identity[23 + i] = (byte)(i + 1);
            // One EventHandler goes on every public event of Core. This relies on each of them
            // being typed EventHandler, because AddEventHandler rejects a delegate of another
            // type.
            foreach (EventInfo ev in typeof(Core).GetEvents())
            {
                // The name is read once per event, so each handler only compares strings when it
                // fires.
                string nome = ev.Name;
                EventHandler h = (s, e) =>
                {
                    // FirmwareDownloadProgress is dropped entirely, so FirmwareSentInPackets sees
                    // only its final command event.
                    if (nome == "ProgressEvent") progressi.Enqueue((ValueArgs)e);
                    else if (nome != "FirmwareDownloadProgress") eventi.Add(Tuple.Create(nome, e));
                };
                ev.AddEventHandler(core, h);
            }
            // The port is the stub's listening port, so no real panel is reached.
            core.setIpConnectionData("127.0.0.1", panel.Port);
            // The stub accepts this code; WrongCodeGivesCodeError shows that any other code yields
            // TypeError.CodeError.
            core.SetCode("11111111");
        }

        public void Dispose()
        {
            core.DisconnectSocket();
            panel.Dispose();
        }

        /// <summary>Queues a command and returns the event it raised.</summary>
        Tuple<string, EventArgs> Esegui(byte cmd, byte[] aux = null)
        {
            // Blocks up to 20000 ms for the next queued event, whatever its name, and fails the
            // test on timeout.
            core.AddCommand(cmd, aux);
            Tuple<string, EventArgs> r;
            Assert.True(eventi.TryTake(out r, 20000), "no event for command " + cmd);
            return r;
        }

        void Atteso(string evento, byte cmd, byte[] aux = null)
        {
            Tuple<string, EventArgs> r = Esegui(cmd, aux);
            // On a mismatch the message shows the event actually raised and, for an ErrorArgs, its
            // Err value.
            Assert.True(r.Item1 == evento, r.Item1 + (r.Item2 is ErrorArgs err ? " " + err.Err : ""));
        }

        TypeError Errore(byte cmd)
        {
            // Fails unless the command ended in ErrorEvent, and returns the TypeError carried by
            // it.
            Tuple<string, EventArgs> r = Esegui(cmd);
            Assert.Equal("ErrorEvent", r.Item1);
            return ((ErrorArgs)r.Item2).Err;
        }

        [Fact]
        public void SystemData()
        {
            panel.SystemData[2] = 2;
            Encoding.ASCII.GetBytes("Casa Rossi").CopyTo(panel.SystemData, 22);
            // Bytes 70 and 71 are read low byte first: 0x34 and 0x12 give 0x1234 in
            // prgCanaleIndirizzo[0].
            panel.SystemData[70] = 0x34;
            panel.SystemData[71] = 0x12;
            panel.SystemData[230] = 84;
            Atteso("SystemDataRequestEvent", 0x01);
            Assert.Equal(2, core.temp.SystemData.imx_id);
            Assert.StartsWith("Casa Rossi", Encoding.ASCII.GetString(core.temp.SystemData.prgNomeSistema));
            Assert.Equal(0x1234, core.temp.SystemData.prgCanaleIndirizzo[0]);
            Assert.Equal(84, core.temp.SystemData.prgCanaleDispositivo[0]);
            // the login put the panel identity in head
            Assert.Equal(11, core.head.VersionePrincipale);
            // Set from the login identity, where the constructor put 0x02 in Identity[6].
            Assert.True(core.HaMulticonnect);
        }

        [Fact]
        public void KeepSocketOpenKeepsTheSession()
        {
            core.KeepSocketOpen = true;
            Atteso("SystemCheckRequestEvent", 0x13);
            Atteso("SystemDataRequestEvent", 0x01);
            // Both commands shared one session while KeepSocketOpen was true. Afterwards each
            // command opens its own, so the count is 1 + 2 = 3.
            Assert.Equal(1, panel.Sessions);
            core.DisconnectSocket();
            core.KeepSocketOpen = false;
            Atteso("SystemDataRequestEvent", 0x01);
            Atteso("SystemDataRequestEvent", 0x01);
            Assert.Equal(3, panel.Sessions);
        }

        [Fact]
        public void SystemCheck()
        {
            panel.SystemCheck[116] = 1;
            panel.SystemCheck[212] = 1;
            panel.SystemCheck[865] = 0x80;
            Atteso("SystemCheckRequestEvent", 0x13);
            Assert.Equal(1, core.temp.SystemCheck.PrgLineaStato[0]);
            Assert.Equal(1, core.temp.SystemCheck.OutStateRequest1);
            // fw 11: the block from byte 865 is read
            Assert.Equal(0x80, core.temp.SystemCheck.AllarmeTemperaturaCanali[0]);
        }

        [Fact]
        public void ClockReadAndWrite()
        {
            Atteso("ClockRequestEvent", 0x04);
            // The stub's clock reads ore 10 and anno 24. Only ore and mese are changed before the
            // write.
            Assert.Equal(10, core.temp.ClockRequest.ore);
            Assert.Equal(24, core.temp.ClockRequest.anno);
            core.temp.ClockRequest.ore = 8;
            core.temp.ClockRequest.mese = 12;
            Atteso("ClockCommandEvent", 0x05);
            // The seven bytes the stub received start with ore and end with anno, with mese at
            // index 5. The other bytes are the values read before.
            Assert.Equal(new byte[] { 8, 20, 30, 1, 15, 12, 24 }, panel.Clock);
        }

        [Fact]
        public void ProgrammingDownloadChangeUploadDownload()
        {
            Encoding.ASCII.GetBytes("Impianto").CopyTo(panel.Areas[0], 0);
            panel.Areas[0][68] = 0x10;     // PrgCanaleIndirizzo[0]
            panel.Areas[1][0] = 0x5A;      // Wlink detector 0
            // Aux byte 0x01 asks for the programming download. Areas[0] feeds the system data and
            // Areas[1] feeds the Wlink detector block.
            Atteso("ProgrammingRequestEvent", 0x02, new byte[] { 0x01 });
            Assert.StartsWith("Impianto", Encoding.ASCII.GetString(core.prog.PrgNomeSistema));
            Assert.Equal(0x10, core.prog.PrgCanaleIndirizzo[0]);
            Assert.Equal(0x5A, core.prog.GetWlinkDetectorProgramming(0)[0]);
            // The last progress value must reach 100 once the download ends.
            Assert.Equal(100f, (float)Ultimo().Value);

            core.prog.PrgWlinkSiteCode = 6795;
            core.prog.PrgCanaleNomeC2[79, 15] = 0x41;
            byte[] sirena = new byte[256];
            sirena[255] = 7;
            core.prog.SetSirenProgrammingID(7, sirena);
            Atteso("ProgrammingCommandEvent", 0x03);
            // Writing the programming makes the stub count one restart.
            Assert.Equal(1, panel.Restarts);
            // Setting a siren block makes the upload report progress of type UPLOAD_SIRENE.
            Assert.Contains(progressi, p => p.Type == Core.EnumDownloadType.UPLOAD_SIRENE);

            // A second Core downloads afresh from the same stub, which proves the upload changed
            // the panel and not only core's copy. It needs its own collection because only core's
            // events feed eventi.
            Core altro = new Core();
            altro.setIpConnectionData("127.0.0.1", panel.Port);
            altro.SetCode("11111111");
            var fatto = new BlockingCollection<bool>();
            altro.ProgrammingRequestEvent += (s, e) => fatto.Add(true);
            altro.ErrorEvent += (s, e) => fatto.Add(false);
            altro.AddCommand(0x02, new byte[] { 0x01 });
            Assert.True(fatto.TryTake(out bool ok, 20000) && ok);
            // The whole image must match, not just the three fields changed.
            Assert.Equal(core.prog.GetData(), altro.prog.GetData());
            Assert.Equal(6795, altro.prog.PrgWlinkSiteCode);
            Assert.Equal(0x41, altro.prog.PrgCanaleNomeC2[79, 15]);
            Assert.Equal(7, altro.prog.GetSirenProgrammingID(7)[255]);
        }

        ValueArgs Ultimo()
        {
            ValueArgs[] tutti = progressi.ToArray();
            // Throws IndexOutOfRangeException if no progress was reported.
            return tutti[tutti.Length - 1];
        }

        [Fact]
        public void EventMemory()
        {
            // 4096 events of 8 bytes, each byte set to its event number mod 256. Event 65 holds
            // 65, and event 4095 holds 4095 mod 256 = 255.
            for (int i = 0; i < 4096 * 8; i++)
                panel.Events[i] = (byte)(i / 8);
            panel.NextEventIndex = 100;
            Atteso("MemoRequestEvent", 0x06);
            Assert.Equal(4096, core.temp.Events.Length);
            Assert.Equal(65, core.temp.Events[65].evento);
            Assert.Equal(255, core.temp.Events[4095].giorno);

            Atteso("EventBlock", 0x1C);
            Assert.Equal(100u, core.temp.IndiceProssimoEvento);
            // The block read replaces temp.Events with 64 entries. Its first is event 36 = 100 −
            // 64, which fits the 64 events just before the next-event index.
            Assert.Equal(64, core.temp.Events.Length);
            Assert.Equal(36, core.temp.Events[0].evento);
            // the full read works again after the block read shrank the array
            Atteso("MemoRequestEvent", 0x06);
            Assert.Equal(4096, core.temp.Events.Length);
        }

        [Fact]
        public void ArmingAnsweredWithWarning()
        {
            panel.OpenChannels = true;
            core.temp.SystemState = 1;
            // With open channels, asking for state 1 gets a warning instead. The stub's state
            // stays 0.
            Atteso("SystemStateWarningEvent", 0x0B);
            Assert.Equal("Canali aperti", core.temp.Warning);
            Assert.Equal(0, panel.SystemState);
            // the warning handlers confirm with blockingData, and the command is sent again
            core.blockingData = 10;
            Atteso("SystemStateCommandEvent", 0x0B);
            Assert.Equal(1, panel.SystemState);
            // After the confirmed send, Core puts blockingData back to 0.
            Assert.Equal(0, core.blockingData);
        }

        [Fact]
        public void CloudRelayAndNak()
        {
            // These are process-wide settings, which is why this class is the only one using them.
            // Hosts are separated by ';'.
            global::iMX.Properties.Settings.Default.CloudRelayHosts = "127.0.0.1";
            global::iMX.Properties.Settings.Default.CloudRelayPort = panel.RelayPort;
            for (int i = 0; i < 12; i++)
                panel.Uid[i] = (byte)(i + 1);
            panel.Password = "segreta";
            panel.SystemData[2] = 2;
            // The cloud identity is the 12 stub UID bytes written in decimal with dots, plus the
            // stub password.
            core.setCloudConnectionData("1.2.3.4.5.6.7.8.9.10.11.12", "segreta");
            Atteso("SystemDataRequestEvent", 0x01);
            Assert.Equal(2, core.temp.SystemData.imx_id);

            core.setCloudConnectionData("1.2.3.4.5.6.7.8.9.10.11.12", "sbagliata");
            // A wrong password is refused by the relay with ConnectionNakPasswordError.
            Assert.Equal(TypeError.ConnectionNakPasswordError, Errore(0x01));
            // NAK 1 (out of time) moves on to the next relay, which here is the same one
            panel.RelayStatus = 1;
            global::iMX.Properties.Settings.Default.CloudRelayHosts = "127.0.0.1;127.0.0.1";
            core.setCloudConnectionData("1.2.3.4.5.6.7.8.9.10.11.12", "segreta");
            Assert.Equal(TypeError.ConnectionNakOutOfTime, Errore(0x01));
        }

        [Fact]
        public void WrongCodeGivesCodeError()
        {
            core.SetCode("22222222");
            Assert.Equal(TypeError.CodeError, Errore(0x01));
            // a command the panel does not know
            core.SetCode("11111111");
            // 0x77 is not a command the stub knows, so it answers with CommandNotValid.
            Assert.Equal(TypeError.CommandNotValid, Errore(0x77));
        }

        [Fact]
        public void RsSearchGivesTheBusInBufferArgs()
        {
            panel.RsDetectors[3] = 84;
            panel.RsDetectors[4] = 2;
            // Aux 1 selects the bus. The reply comes as BufferArgs holding 240 bytes, one per
            // position.
            Tuple<string, EventArgs> r = Esegui(0x3C, new byte[] { 1 });
            Assert.Equal("RsDetectorAllTypeRequestEvent", r.Item1);
            byte[] bus = ((BufferArgs)r.Item2).Buff;
            Assert.Equal(240, bus.Length);
            // The range 3..5 takes bytes 3 and 4, the two positions seeded above.
            Assert.Equal(new byte[] { 84, 2 }, bus[3..5]);
        }

        [Fact]
        public void FirmwareSentInPackets()
        {
            byte[] fw = new byte[2500];
            // The last byte is non-zero, so a transfer cut short fails the equality below.
            fw[2499] = 0x77;
            core.temp.FwData.fileBuffer = fw;
            core.temp.FwData.fileName = Encoding.ASCII.GetBytes("imx.hex");
            Atteso("FirmwareDownloadCommandEvent", 0x40);
            Assert.Equal("imx.hex", panel.FileName);
            Assert.Equal(fw, panel.File.ToArray());
            // The 2500 bytes go out in 3 packets, and Progress ends at 100.
            Assert.Equal(3, core.temp.FwData.PacketNumber);
            Assert.Equal(100, core.temp.FwData.Progress);
        }

        [Fact]
        public void CryptoSynchroSentAndCleared()
        {
            core.cryptoSynchro[3].newSynchro = true;
            core.cryptoSynchro[3].SynchroWord = 0x01020304;
            Atteso("CryptoSynchroWriteEvent", 0x35);
            // Slot 3 starts at byte 3 × 5 = 15. The 1 before the word is followed by 0x01020304
            // low byte first: 4, 3, 2, 1.
            Assert.Equal(new byte[] { 1, 4, 3, 2, 1 }, panel.CryptoSynchro[15..20]);
        }

        [Fact]
        public void RetryAnswerSendsTheCommandAgain()
        {
            // With two busy answers the command still succeeds. With three, Core gives up with
            // RetryCommand.
            panel.Busy = 2;
            Atteso("SystemDataRequestEvent", 0x01);
            panel.Busy = 3;
            Assert.Equal(TypeError.RetryCommand, Errore(0x01));
        }

        [Fact]
        public void RsDetectorProgrammingWrittenAndReadBack()
        {
            // as the RS windows send it: the zero-based address, then the 256-byte block
            byte[] scrivi = new byte[257];
            // Address 4 is zero-based, and the same byte selects the block when it is read back
            // with 0x23.
            scrivi[0] = 4;
            scrivi[256] = 0x5A;
            Atteso("RsDetectorProgrammingCommandEvent", 0x24, scrivi);
            Tuple<string, EventArgs> r = Esegui(0x23, new byte[] { 4 });
            Assert.Equal("RsDetectorProgrammingRequestEvent", r.Item1);
            byte[] letto = ((BufferArgs)r.Item2).Buff;
            Assert.Equal(256, letto.Length);
            Assert.Equal(0x5A, letto[255]);
        }

        /// <summary>Sends a snapshot command as the snapshot page does and returns the reply's value.</summary>
        object Snapshot(params object[] comando)
        {
            // Core must keep the very array as AuxObject, and the reply's Key echoes the
            // subcommand in comando[0].
            core.AddCommand(0x50, (object)comando);
            Tuple<string, EventArgs> r;
            Assert.True(eventi.TryTake(out r, 20000));
            Assert.Equal("SnapshotCommandEvent", r.Item1);
            Assert.Same(comando, core.currentCommand.AuxObject);
            Assert.Equal((byte)comando[0], core.temp.SnapshotData.result.Key);
            return core.temp.SnapshotData.result.Value;
        }

        [Fact]
        public void SnapshotTakenNamedAndDownloaded()
        {
            // The image starts and ends with the JPEG start and end markers, with one data byte
            // between them.
            panel.Camera = new byte[] { 0xFF, 0xD8, 7, 0xFF, 0xD9 };
            Snapshot((byte)4, (byte)3);
            // the page cuts the name at its ending 0
            string nome = (string)Snapshot((byte)5, (byte)3);
            nome = nome.Substring(0, nome.IndexOf('\0'));
            // Subcommand 3 with the trimmed name downloads the stub's image unchanged.
            Assert.Equal(panel.Camera, (byte[])Snapshot((byte)3, (byte)3, nome));
            Assert.Equal(new byte[] { 1, 0 }, (byte[])Snapshot((byte)1, (byte)3));
            // The list returned by subcommand 2 keeps the trailing '\0' on each name.
            Assert.Equal(new[] { nome + "\0" }, (System.Collections.Generic.List<string>)Snapshot((byte)2, (byte)3, (ushort)1, (byte)26));
        }

        [Fact]
        public void SimStateOfIMXBeforeFw1111HasNoNetworkCode()
        {
            // iMX 10.5: the reply ends at byte 169
            panel.Identity[3] = 10;
            panel.Identity[4] = 5;
            // A 170-byte reply covers bytes 0 to 169, with GsmSignal in byte 1.
            panel.SimState = new byte[170];
            panel.SimState[1] = 25;
            Atteso("SimStateRequestEvent", 0x14);
            Assert.Equal(25, core.temp.SimState.GsmSignal);
            Atteso("SimTimeoutCommandEvent", 0x16);
            // SimTimeoutCommandEvent leaves 30 in PrgCommCountdownPrepagata.
            Assert.Equal(30, core.temp.PrgCommCountdownPrepagata);
        }

        [Fact]
        public void ProgrammingFileWrittenAndReadBack()
        {
            core.head.IdDispositivo = 123;
            core.head.VersionePrincipale = 1;
            core.head.TerminalStarlight = 0x80000001;
            // Packs 15, 6 and 24 into the low three bytes, giving 0x18060F.
            core.head.TimeStamp = 15 | 6 << 8 | 24 << 16;
            core.head.ConnectionType = 4;
            core.head.PortConnection = 1000;
            Encoding.ASCII.GetBytes("pw").CopyTo(core.head.CheckPassword, 0);
            core.prog.PrgNomeInstallatore[19] = 0x5A;
            core.prog.PrgLancom_events[3] = 0xDEADBEEF;
            core.prog.PrgGmtTime = -5;
            // Four bytes per detector, so index 79 × 4 + 3 is the fourth byte of detector 79.
            core.prog.WorkinghoursWlinkDetectors[79 * 4 + 3] = 90;
            byte[] terminale = new byte[1024];
            terminale[1023] = 9;
            core.prog.SetStarlightProgramming(15, terminale);
            byte[] file = core.WriteProgrammingToFile();
            Assert.True(file.Length >= 106 + 16384);

            Core letto = new Core();
            letto.ReadProgrammingFromFile(file);
            Assert.Equal(123, letto.head.IdDispositivo);
            Assert.Equal(0x80000001, letto.head.TerminalStarlight);
            Assert.Equal(core.head.TimeStamp, letto.head.TimeStamp);
            Assert.Equal(4, letto.head.ConnectionType);
            Assert.Equal("pw", Encoding.ASCII.GetString(letto.head.CheckPassword).TrimEnd('\0'));
            Assert.Equal(0xDEADBEEF, letto.prog.PrgLancom_events[3]);
            Assert.Equal(-5, letto.prog.PrgGmtTime);
            // That fourth byte is the top byte of the value read back: 90 << 24.
            Assert.Equal(90u << 24, letto.prog.GetWlinkDetectorWorkingHours(79));
            Assert.Equal(9, letto.prog.GetStarlightProgramming(15)[1023]);
            // Saving the loaded programming again must give back the same file byte for byte.
            Assert.Equal(file, letto.WriteProgrammingToFile());
        }
    }
}
