using System;
using System.Collections.Concurrent;
using iMX.CustomArgs;
using Panel;
using SoloLite;
using Xunit;

namespace Tests.Solo
{
    // Solo's core (SoloLite.Core on iMX.Core's engine) driven as Solo drives it: code and
    // connection set, commands 2 to 6 queued, the result read from the event raised and from
    // prog/temp. The panel is stubs/Panel holding a Solo Lite panel: one 16,384-byte programming
    // area and an event memory read in packets of 32.
    public class SoloCoreTests : IDisposable
    {
        /// <summary>
        /// Sized to the programming area, so area 0 can hold the whole image a Programmazione
        /// produces with GetData.
        /// </summary>
        readonly PanelStub panel = new PanelStub(16384);
        readonly Core core = new Core();
        readonly BlockingCollection<Tuple<string, EventArgs>> eventi = new BlockingCollection<Tuple<string, EventArgs>>();

        public SoloCoreTests()
        {
            panel.Identity[2] = 1;      // SOLO_LITE
            panel.Identity[3] = 1;
            panel.Identity[4] = 5;
            // Panel and core use the same packet size, so the panel splits the event memory where
            // the core expects it.
            panel.EventsPerPacket = Core.EVENTI_PACCHETTO;
            // The events Solo's windows subscribe.
            core.ProgrammingRequestEvent += (s, e) => eventi.Add(Tuple.Create("ProgrammingRequestEvent", e));
            core.ProgrammingCommandEvent += (s, e) => eventi.Add(Tuple.Create("ProgrammingCommandEvent", e));
            core.ClockRequestEvent += (s, e) => eventi.Add(Tuple.Create("ClockRequestEvent", e));
            core.ClockCommandEvent += (s, e) => eventi.Add(Tuple.Create("ClockCommandEvent", e));
            core.MemoRequestEvent += (s, e) => eventi.Add(Tuple.Create("MemoRequestEvent", e));
            core.ErrorEvent += (s, e) => eventi.Add(Tuple.Create("ErrorEvent", e));
            core.setIpConnectionData("127.0.0.1", panel.Port);
            core.SetCode("11111111");
        }

        public void Dispose()
        {
            core.DisconnectSocket();
            panel.Dispose();
        }

        /// <summary>
        /// Queues a command with no argument and takes the next queued event, waiting up to 20 s. A
        /// wrong event fails with its name and, for ErrorArgs, the Err value. An event left untaken
        /// would be taken by the next call instead, so each command here must raise exactly one
        /// event.
        /// </summary>
        void Atteso(string evento, byte cmd)
        {
            core.AddCommand(cmd, null);
            Tuple<string, EventArgs> r;
            Assert.True(eventi.TryTake(out r, 20000), "no event for command " + cmd);
            Assert.True(r.Item1 == evento, r.Item1 + (r.Item2 is ErrorArgs err ? " " + err.Err : ""));
        }

        [Fact]
        public void Programming_ReadChangedWrittenAndReadAgain()
        {
            Programmazione inCentrale = new Programmazione();
            inCentrale.PrgCanaleIndirizzo[10] = 0x4321;
            inCentrale.PrgWlinkSiteCode = 6795;
            inCentrale.PrgWlinkProtocol = 7;
            panel.Areas[0] = inCentrale.GetData();

            // The read must bring back the values planted in area 0, not a blank programming.
            Atteso("ProgrammingRequestEvent", 2);
            Assert.Equal(0x4321, core.prog.PrgCanaleIndirizzo[10]);
            Assert.Equal(6795, core.prog.PrgWlinkSiteCode);
            Assert.Equal(7, core.prog.PrgWlinkProtocol);
            Assert.Equal(1, core.head.IdDispositivo);

            core.prog.PrgCodiceNumero[0] = 0xFF123456;
            core.prog.PrgWlinkProtocol = 9;
            Atteso("ProgrammingCommandEvent", 3);
            // Command 3 writes core.prog byte for byte into area 0 and makes the panel restart
            // once.
            Assert.Equal(core.prog.GetData(), panel.Areas[0]);
            Assert.Equal(1, panel.Restarts);

            // A second Core with its own connection reads the area again, so the written values
            // are proven in the panel and not only in the first core's prog. It reports into the
            // same queue.
            Core altro = new Core();
            altro.ProgrammingRequestEvent += (s, e) => eventi.Add(Tuple.Create("ProgrammingRequestEvent", e));
            altro.setIpConnectionData("127.0.0.1", panel.Port);
            altro.SetCode("11111111");
            altro.AddCommand(2, null);
            Tuple<string, EventArgs> r;
            Assert.True(eventi.TryTake(out r, 20000) && r.Item1 == "ProgrammingRequestEvent");
            Assert.Equal(0xFF123456u, altro.prog.PrgCodiceNumero[0]);
            Assert.Equal(9, altro.prog.PrgWlinkProtocol);
            altro.DisconnectSocket();
        }

        [Fact]
        public void Clock_ReadAndWritten()
        {
            panel.Clock = new byte[] { 9, 45, 30, 2, 15, 6, 24 };
            Atteso("ClockRequestEvent", 4);
            Assert.Equal(9, core.temp.ClockRequest.ore);
            Assert.Equal(45, core.temp.ClockRequest.minuti);
            Assert.Equal(15, core.temp.ClockRequest.giorno_del_mese);
            Assert.Equal(24, core.temp.ClockRequest.anno);

            // As the clock window: the request goes in temp before command 5 is queued.
            global::iMX.ClockRequest c = new global::iMX.ClockRequest() { ore = 18, minuti = 5, secondi = 0, giorno_del_mese = 31, mese = 12, anno = 26 };
            core.temp.ClockRequest = c;
            Atteso("ClockCommandEvent", 5);
            // The request's fields land where the earlier read found them: ore at byte 0, minuti
            // at 1, giorno_del_mese at 4 and anno at 6.
            Assert.Equal(new byte[] { 18, 5, 0, 2, 31, 12, 26 }, panel.Clock);
        }

        [Fact]
        public void EventMemory_All2048EventsInPacketsOf32()
        {
            // Each event takes 8 bytes, and bytes 0, 6 and 7 get values derived from the index.
            // For example, i = 1000 gives day 21, code 1 and detail 125.
            for (int i = 0; i < Core.NUM_EVENTI; i++)
            {
                panel.Events[i * 8] = (byte)(1 + i % 28);     // day
                panel.Events[i * 8 + 6] = (byte)(1 + i % 200); // code
                panel.Events[i * 8 + 7] = (byte)(i / 8);       // detail
            }
            Atteso("MemoRequestEvent", 6);
            Assert.Equal(Core.NUM_EVENTI, core.temp.Events.Length);
            // Indices 31 and 32 sit on either side of the first packet boundary, and the last
            // index shows the final packet arrived.
            foreach (int i in new[] { 0, 31, 32, 1000, Core.NUM_EVENTI - 1 })
            {
                Assert.Equal((byte)(1 + i % 28), core.temp.Events[i].giorno);
                Assert.Equal((byte)(1 + i % 200), core.temp.Events[i].evento);
                Assert.Equal((byte)(i / 8), core.temp.Events[i].evento1);
            }
        }
    }
}
