using System;
using iMX;
using iMX.CustomArgs;

namespace SoloLite
{
    /// <summary>
    /// The Solo Lite panel as Solo drives it: iMX.Core's engine (connection, cloud relay, command
    /// queue, events, dongle) with what differs for Solo Lite: the programming is
    /// SoloLite.Programmazione, sent, read and saved as one 16,384-byte area (so a .slt file is
    /// the 106-byte header and that image, with no Wlink extras); the event memory holds 2048
    /// events, read as 64 packets of 32; the capacities are those of the Solo Lite image.
    /// </summary>
    public class Core : iMX.Core
    {
        /// <summary>Events in the Solo Lite memory, and events in each packet of command 0x06.</summary>
        public const int NUM_EVENTI = 2048;
        public const int EVENTI_PACCHETTO = 32;

        public new Programmazione prog = new Programmazione();

        /// <summary>
        /// Starts on an empty programming: every user code and timer event free (0xFFFFFFFF and
        /// 0xFFFF, as Solo's pages free them).
        /// </summary>
        public Core()
        {
            Array.Fill(prog.PrgCodiceNumero, 0xFFFFFFFF);
            Array.Fill(prog.PrgEventoTimerSistema, (UInt16)0xFFFF);
            temp.Events = new Event[NUM_EVENTI];
        }

        public override int MaxCanali { get { return prog.PrgCanaleDispositivo.Length; } }
        public override int MaxUtenti { get { return prog.PrgCodiceNumero.Length; } }
        public override int MaxLineeFilari { get { return prog.PrgLineaGruppi.Length; } }
        public override int MaxSireneWlink { get { return prog.PrgWlinkSireneTipo.Length; } }
        public override int MaxTerminaliWlink { get { return prog.PrgWlinkTerminaliTipo.Length; } }
        public override int MaxExtenderWlink { get { return prog.PrgWlinkRepeaterPaths.GetLength(1); } }

        protected override byte[][] AreeProgrammazione()
        {
            return new byte[][] { prog.GetData() };
        }

        protected override void ImpostaAreeProgrammazione(byte[][] aree)
        {
            if (!prog.ReadData(aree[0], 0))
                throw new ErroreProtocollo(TypeError.CommandError);
        }

        /// <summary>
        /// Command 0x06: 64 packets of 32 events; request DATA = packet index, reply payload = 256
        /// bytes.
        /// </summary>
        protected override void LeggiMemoria()
        {
            if (temp.Events == null || temp.Events.Length != NUM_EVENTI)
                temp.Events = new Event[NUM_EVENTI];
            for (int i = 0; i < NUM_EVENTI / EVENTI_PACCHETTO; i++)
            {
                if (temp.ReadBuffEvents(Richiedi(0x06, new byte[] { (byte)i }, EVENTI_PACCHETTO * 8), i, EVENTI_PACCHETTO) != ReturnRead.READ_OK)
                    throw new ErroreProtocollo(TypeError.CommandError);
            }
        }
    }
}
