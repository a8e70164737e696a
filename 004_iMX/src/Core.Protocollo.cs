using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using iMX.CustomArgs;
using iMX.Structs;

namespace iMX
{
    /// <summary>
    /// The panel link: connection (direct TCP or cloud relay), session, command queue and worker.
    ///
    /// Cloud relay handshake (the one RallaDex's cloud check uses): connect to a relay from
    /// Properties.Settings (CloudRelayHosts, tried in order, CloudRelayPort), send 42 bytes
    /// "REQ:" + the 12 UID bytes (the dot-separated decimals of the UID) + the password in ASCII
    /// (26 bytes, zero padded). The relay answers one status byte: 0 ACK, after which the socket
    /// carries the panel's own stream; 1 out of time and 2 system not found, which move on to the
    /// next relay; 3 not registered, 4 busy, 5 asleep, 6 wrong password, which stop
    /// (TypeError.ConnectionNak*).
    ///
    /// Frame envelope, the same both ways and for every command:
    /// <code>
    ///   [0..1] LEN   big-endian count of the bytes CMD + DATA (1..65535)
    ///   [2]    CMD   command number (the AddCommand id); 0x00 is the session frame
    ///   [3..]  DATA  LEN - 1 bytes; in a reply DATA[0] is the status, the payload follows
    ///   [last] CHK   XOR of every byte before it, XORed with the 4 session-key bytes
    /// </code>
    /// Session: as soon as the stream is open the panel sends a session frame whose DATA is the
    /// 4-byte session key (its CHK is computed with the key it carries). The client answers with a
    /// session frame whose DATA is the user code in ASCII, zero padded to 8 bytes, each byte XORed
    /// with key[i % 4]. The reply's payload is the panel identity in the layout of
    /// TempData.ReadOkResponse. No key frame in time gives KeyNotReceived; a frame whose CHK does
    /// not match gives KeyError. Reply status: 0 OK, 1 warning (payload: ASCII text, read by
    /// TempData.ReadWarning), then the errors of STATI_ERRORE; 10 (retry) sends the same request
    /// again, up to TENTATIVI times in all, then gives RetryCommand; a reply to another command
    /// gives ResponseNotExpected.
    /// Transfers longer than one frame go in blocks of 1024 bytes (programming areas, event
    /// memory, firmware); each block is one request and one reply.
    /// </summary>
    public partial class Core
    {
        const byte CMD_SESSIONE = 0x00;
        const byte STATO_OK = 0x00;
        const byte STATO_AVVISO = 0x01;
        const byte STATO_RIPETI = 10;
        /// <summary>Times a request is sent while the panel answers 10 (retry).</summary>
        const int TENTATIVI = 3;
        /// <summary>Reply status codes from 2 on, each with the error it gives.</summary>
        static readonly TypeError[] STATI_ERRORE =
        {
            TypeError.CodeError,        // 2
            TypeError.CodeNotAllowed,   // 3
            TypeError.OutOfTime,        // 4
            TypeError.CommandError,     // 5
            TypeError.CommandNotValid,  // 6
            TypeError.ParameterError,   // 7
            TypeError.NotAllowed,       // 8
            TypeError.WifiNotEnabled,   // 9
            TypeError.RetryCommand,     // 10
        };
        /// <summary>Relay status codes 1..6.</summary>
        static readonly TypeError[] NAK_RELAY =
        {
            TypeError.ConnectionNakOutOfTime,
            TypeError.ConnectionNakSystemNotFound,
            TypeError.ConnectionNakNoRegister,
            TypeError.ConnectionNakSystemBusy,
            TypeError.ConnectionNakSystemSleep,
            TypeError.ConnectionNakPasswordError,
        };

        protected const int BLOCCO = 1024;

        // Numbers of the commands that the callers name symbolically.
        const byte CMD_RS485_SIREN_READ = 0x3D;
        const byte CMD_FWDEVICE_REQUEST = 0x40;
        const byte CMD_FILE_DESTINATION = 0x41;
        const byte CMD_UPG_PERIPH_FIRMWARE = 0x42;
        const byte CMD_SNAPSHOT = 0x50;

        readonly SocketTCP socket = new SocketTCP();
        readonly Queue<Command> coda = new Queue<Command>();
        Thread worker;

        bool cloud;
        string host = "";
        int port = 1000;
        string uid = "";
        string password = "";
        string code = "";
        byte[] chiave = new byte[4];
        bool sessione;
        byte[] ricevuti = new byte[0];

        /// <summary>Keeps the connection open between commands (SocketTCP.KeepSocketOpen).</summary>
        public bool KeepSocketOpen
        {
            get { return socket.KeepSocketOpen; }
            set { socket.KeepSocketOpen = value; }
        }

        /// <summary>User code (4 to 8 digits) sent at each login.</summary>
        public void SetCode(string userCode)
        {
            code = userCode ?? "";
        }

        /// <summary>Direct TCP to the panel.</summary>
        public void setIpConnectionData(string host, int port)
        {
            cloud = false;
            this.host = host;
            this.port = port;
            sessione = false;
        }

        /// <summary>Through the cloud relay: uid is 12 dot-separated decimals, password up to 26 characters.</summary>
        public void setCloudConnectionData(string uid, string password)
        {
            cloud = true;
            this.uid = uid ?? "";
            this.password = password ?? "";
            sessione = false;
        }

        public void DisconnectSocket()
        {
            lock (socket)
            {
                socket.ForceDisconnect();
                sessione = false;
            }
        }

        public void AddCommand(byte id, byte[] auxData = null)
        {
            Accoda(new Command(id, auxData));
        }

        public void AddCommand(byte id, object auxObject)
        {
            Command c = new Command(id, null);
            c.AuxObject = auxObject;
            Accoda(c);
        }

        void Accoda(Command c)
        {
            lock (coda)
            {
                coda.Enqueue(c);
                if (worker == null)
                {
                    worker = new Thread(Lavora) { IsBackground = true, Name = "iMX.Core" };
                    worker.Start();
                }
                Monitor.Pulse(coda);
            }
        }

        void Lavora()
        {
            while (true)
            {
                Command c;
                lock (coda)
                {
                    while (coda.Count == 0)
                        Monitor.Wait(coda);
                    c = coda.Dequeue();
                }
                Esegui(c);
            }
        }

        /// <summary>
        /// Runs one command: connects and logs in if needed, exchanges the frames, parses the
        /// reply, closes the socket unless KeepSocketOpen, then raises the command's event, or
        /// ErrorEvent with the error that stopped it.
        /// </summary>
        void Esegui(Command c)
        {
            EventHandler evento = null;
            EventArgs args = EventArgs.Empty;
            ErrorArgs errore = null;
            lock (socket)
            {
                currentCommand = c;
                try
                {
                    Connetti();
                    evento = EseguiComando(c, ref args);
                    socket.Disconnect();
                    if (!socket.Connected)
                        sessione = false;
                }
                catch (ErroreProtocollo ex)
                {
                    errore = new ErrorArgs { Err = ex.Errore, Ex = ex };
                }
                catch (SocketException ex)
                {
                    errore = new ErrorArgs { Err = DaSocket(ex, false), Ex = ex };
                }
                catch (Exception ex)
                {
                    errore = new ErrorArgs { Err = TypeError.GenericException, Ex = ex };
                }
                if (errore != null)
                {
                    try { socket.ForceDisconnect(); } catch (Exception) { }
                    sessione = false;
                }
            }
            if (errore != null)
                Solleva(ErrorEvent, errore);
            else
                Solleva(evento, args);
        }

        /// <summary>Raises an event on the worker; a handler's exception does not stop the worker.</summary>
        protected void Solleva(EventHandler evento, EventArgs args)
        {
            try
            {
                evento?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
            }
        }

        protected void Progresso(EnumDownloadType tipo, float percentuale)
        {
            Solleva(ProgressEvent, new ValueArgs { Type = tipo, Value = percentuale });
        }

        /// <summary>Runs one command's frames and returns the event that reports it.</summary>
        protected virtual EventHandler EseguiComando(Command c, ref EventArgs args)
        {
            byte[] aux = c.AuxData ?? new byte[0];
            byte[] r;
            byte stato;
            switch (c.Id)
            {
                case 0x01:
                    Verifica(temp.ReadSystemData(Transazione(c.Id, aux)));
                    return SystemDataRequestEvent;
                case 0x02:
                    ScaricaProgrammazione();
                    return ProgrammingRequestEvent;
                case 0x03:
                case 0x46:
                    InviaProgrammazione(c.Id);
                    return ProgrammingCommandEvent;
                case 0x04:
                    Verifica(temp.ReadClockRequest(Transazione(c.Id, aux)));
                    return ClockRequestEvent;
                case 0x05:
                    Transazione(c.Id, temp.WriteClockCommand());
                    return ClockCommandEvent;
                case 0x06:
                    LeggiMemoria();
                    return MemoRequestEvent;
                case 0x0B:
                    r = Transazione(c.Id, new byte[] { temp.SystemState, (byte)blockingData }, out stato);
                    blockingData = 0;
                    if (stato == STATO_AVVISO)
                    {
                        Verifica(temp.ReadWarning(r));
                        return SystemStateWarningEvent;
                    }
                    return SystemStateCommandEvent;
                case 0x11:
                    Transazione(c.Id, aux);
                    return OutputStateCommandEvent;
                case 0x13:
                    Verifica(temp.ReadSystemCheck(Transazione(c.Id, aux), head.VersionePrincipale, head.VersioneRevisioni, head.IdDispositivo));
                    return SystemCheckRequestEvent;
                case 0x14:
                case 0x15:
                    Verifica(temp.ReadSimState(Transazione(c.Id, aux), head.VersionePrincipale, head.VersioneRevisioni, head.IdDispositivo));
                    return c.Id == 0x14 ? SimStateRequestEvent : SimNewStateRequestEvent;
                case 0x16:
                    temp.PrgCommCountdownPrepagata = Richiedi(c.Id, aux, 1)[0];
                    return SimTimeoutCommandEvent;
                case 0x1C:
                    r = Richiedi(c.Id, aux, 4);
                    Verifica(temp.ReadBlockEvents(r));
                    temp.IndiceProssimoEvento = Utils.BytesToUInt32(r, 0, TypeEndian.LITTLE_ENDIAN);
                    return EventBlock;
                case 0x1D: Transazione(c.Id, aux); return WlinkProgrammingCommandEvent;
                case 0x1E: Transazione(c.Id, aux); return WlinkTestCommandEvent;
                case 0x1F: Transazione(c.Id, aux); return CommunicatorCallCommandEvent;
                case 0x20: Transazione(c.Id, aux); return FullTestCommandEvent;
                case 0x21: Transazione(c.Id, aux); return WlinkSirenTestCommandEvent;
                case 0x22:
                    temp.FullTestState = Richiedi(c.Id, aux, 1)[0];
                    return FullTestRequestEvent;
                case 0x24: Transazione(c.Id, aux); return RsDetectorProgrammingCommandEvent;
                case 0x25: Transazione(c.Id, aux); return RsDetectorTestCommandEvent;
                case 0x2D:
                    temp.ServiceCounter = Utils.BytesToUInt16(Richiedi(c.Id, aux, 2), 0, TypeEndian.LITTLE_ENDIAN);
                    return ServiceEvent;
                case 0x2E:
                    r = Richiedi(c.Id, aux, 2);
                    temp.BatteryDateMonth = r[0];
                    temp.BatteryDateYear = r[1];
                    return BatteryDateEvent;
                case 0x2F: Transazione(c.Id, aux); return PeripheralSearchEvent;
                case 0x35:
                    Transazione(c.Id, DatiCryptoSynchro());
                    return CryptoSynchroWriteEvent;
                case 0x4B: Transazione(c.Id, aux); return RsSirenTestCommandEvent;
                case 0x23:
                case 0x34:
                case 0x3C:
                case CMD_RS485_SIREN_READ:
                case CMD_UPG_PERIPH_FIRMWARE:
                    args = new BufferArgs { Buff = Transazione(c.Id, aux) };
                    switch (c.Id)
                    {
                        case 0x23: return RsDetectorProgrammingRequestEvent;
                        case 0x34: return RsDetectorTypeRequestEvent;
                        case 0x3C: return RsDetectorAllTypeRequestEvent;
                        case CMD_RS485_SIREN_READ: return RsSirenTypeRequestEvent;
                        default: return PeriphUpgCmdEvent;
                    }
                case CMD_FWDEVICE_REQUEST:
                    InviaFile(c.Id);
                    return FirmwareDownloadCommandEvent;
                case CMD_FILE_DESTINATION:
                    InviaFile(c.Id);
                    return FileDownloadCommandEvent;
                case CMD_SNAPSHOT:
                    r = Richiedi(c.Id, c.AuxObject != null ? DaOggetto(c.AuxObject) : aux, 2);
                    temp.SnapshotData.result = new KeyValuePair<byte, object>(r[0], ValoreSnapshot(r));
                    return SnapshotCommandEvent;
                default:
                    throw new ErroreProtocollo(TypeError.CommandNotValid);
            }
        }

        #region Trasferimenti

        /// <summary>
        /// The programming areas, in file order, each sent and read in 1024-byte blocks: the
        /// image, then the Wlink detector data, the RS terminals and the RS sirens. A panel with
        /// another image overrides this, ImpostaAreeProgrammazione and TipoUpload.
        /// </summary>
        protected virtual byte[][] AreeProgrammazione()
        {
            byte[][] radio = prog.GetDatiRadio();
            return new byte[][] { prog.GetData(), radio[0], radio[1], radio[2] };
        }

        protected virtual void ImpostaAreeProgrammazione(byte[][] aree)
        {
            int offset = 0;
            prog.ReadData(aree[0], ref offset);
            prog.SetDatiRadio(aree[1], aree[2], aree[3]);
        }

        /// <summary>Progress type of each area while uploading.</summary>
        protected virtual EnumDownloadType TipoUpload(int area)
        {
            EnumDownloadType[] tipi = { EnumDownloadType.UPLOAD_CENTRALE, EnumDownloadType.UPLOAD_SENSORI, EnumDownloadType.UPLOAD_TERMINALI, EnumDownloadType.UPLOAD_SIRENE };
            return tipi[area];
        }

        static byte[] Parte(byte[] src, int start, int len)
        {
            byte[] res = new byte[len];
            Array.Copy(src, start, res, 0, len);
            return res;
        }

        static int Blocchi(int len)
        {
            return (len + BLOCCO - 1) / BLOCCO;
        }

        /// <summary>Command 0x02: request DATA = area, block (2 bytes BE); reply payload = the block.</summary>
        void ScaricaProgrammazione()
        {
            byte[][] aree = AreeProgrammazione();
            int totale = 0, fatti = 0;
            foreach (byte[] a in aree)
                totale += Blocchi(a.Length);
            for (int a = 0; a < aree.Length; a++)
            {
                for (int b = 0; b < Blocchi(aree[a].Length); b++)
                {
                    int len = Math.Min(BLOCCO, aree[a].Length - b * BLOCCO);
                    byte[] r = Richiedi(0x02, new byte[] { (byte)a, (byte)(b >> 8), (byte)b }, len);
                    Array.Copy(r, 0, aree[a], b * BLOCCO, len);
                    Progresso(EnumDownloadType.DOWNLOAD_CENTRALE, ++fatti * 100f / totale);
                }
            }
            ImpostaAreeProgrammazione(aree);
        }

        /// <summary>
        /// Commands 0x03 (the panel restarts after) and 0x46: request DATA = area, block (2 bytes
        /// BE), the block's bytes; then DATA = 0xFF closes the transfer and the panel applies it.
        /// </summary>
        void InviaProgrammazione(byte cmd)
        {
            byte[][] aree = AreeProgrammazione();
            for (int a = 0; a < aree.Length; a++)
            {
                int n = Blocchi(aree[a].Length);
                for (int b = 0; b < n; b++)
                {
                    int len = Math.Min(BLOCCO, aree[a].Length - b * BLOCCO);
                    byte[] data = new byte[3 + len];
                    data[0] = (byte)a;
                    data[1] = (byte)(b >> 8);
                    data[2] = (byte)b;
                    Array.Copy(aree[a], b * BLOCCO, data, 3, len);
                    Transazione(cmd, data);
                    Progresso(TipoUpload(a), (b + 1) * 100f / n);
                }
            }
            Transazione(cmd, new byte[] { 0xFF }, out _, true);
        }

        /// <summary>
        /// Command 0x06: the whole event memory, 64 packets of 64 events; request DATA = packet
        /// index, reply payload = 512 bytes (TempData.ReadBuffEvents).
        /// </summary>
        protected virtual void LeggiMemoria()
        {
            if (temp.Events == null || temp.Events.Length != 4096)
                temp.Events = new Event[4096];
            for (int i = 0; i < 64; i++)
                Verifica(temp.ReadBuffEvents(Richiedi(0x06, new byte[] { (byte)i }, 512), i));
        }

        /// <summary>
        /// Firmware or file to the panel, from temp.FwData: DATA = 0x00 + file name, then
        /// 0x01 + packet index (2 bytes BE) + up to 1024 bytes for each packet, then 0x02, whose
        /// reply payload is the upgrade result.
        /// </summary>
        void InviaFile(byte cmd)
        {
            byte[] file = temp.FwData.fileBuffer ?? new byte[0];
            byte[] nome = temp.FwData.fileName ?? new byte[0];
            byte[] inizio = new byte[1 + nome.Length];
            nome.CopyTo(inizio, 1);
            Transazione(cmd, inizio);
            int n = Blocchi(file.Length);
            temp.FwData.PacketNumber = n;
            for (int i = 0; i < n; i++)
            {
                Stopwatch sw = Stopwatch.StartNew();
                int len = Math.Min(BLOCCO, file.Length - i * BLOCCO);
                byte[] data = new byte[3 + len];
                data[0] = 0x01;
                data[1] = (byte)(i >> 8);
                data[2] = (byte)i;
                Array.Copy(file, i * BLOCCO, data, 3, len);
                Transazione(cmd, data, out _, true);
                temp.FwData.PacketCounter = i + 1;
                temp.FwData.TimePerPacket = sw.Elapsed.Ticks;
                temp.FwData.Progress = (i + 1) * 100 / n;
                Solleva(FirmwareDownloadProgress, EventArgs.Empty);
            }
            temp.FwData.upgradeResult = Transazione(cmd, new byte[] { 0x02 }, out _, true);
        }

        byte[] DatiCryptoSynchro()
        {
            byte[] data = new byte[cryptoSynchro.Length * 5];
            for (int i = 0; i < cryptoSynchro.Length; i++)
            {
                data[i * 5] = (byte)(cryptoSynchro[i].newSynchro ? 1 : 0);
                Utils.UInt32ToBytes(ref data, i * 5 + 1, cryptoSynchro[i].SynchroWord, TypeEndian.LITTLE_ENDIAN);
            }
            return data;
        }

        /// <summary>The snapshot command's object[] as bytes: a byte as is, a ushort LE, a string in ASCII ending with 0.</summary>
        static byte[] DaOggetto(object aux)
        {
            List<byte> res = new List<byte>();
            foreach (object o in aux as object[] ?? new object[] { aux })
            {
                if (o is byte b) res.Add(b);
                else if (o is ushort u) res.AddRange(Utils.UInt16ToBytes(u, TypeEndian.LITTLE_ENDIAN));
                else if (o is string s) { res.AddRange(Encoding.ASCII.GetBytes(s)); res.Add(0); }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Snapshot reply payload: [0] command type, [1] kind (0 none, 1 bytes, 2 names each ending
        /// with 0, 3 a text ending with 0 or nothing), data. Names and text keep their ending 0,
        /// where the snapshot page cuts them.
        /// </summary>
        static object ValoreSnapshot(byte[] r)
        {
            byte[] data = Parte(r, 2, r.Length - 2);
            switch (r[1])
            {
                case 1: return data;
                case 2: return new List<string>(Encoding.ASCII.GetString(data).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries)).ConvertAll(n => n + "\0");
                case 3: return Encoding.ASCII.GetString(data);
                default: return null;
            }
        }

        #endregion

        #region Connessione e frame

        void Connetti()
        {
            if (sessione && socket.Connected)
                return;
            sessione = false;
            ricevuti = new byte[0];
            socket.ForceDisconnect();
            if (cloud)
                ConnettiCloud();
            else
                ApriSocket(host, port);
            Login();
        }

        void ApriSocket(string indirizzo, int porta)
        {
            try
            {
                socket.setEndPoint(indirizzo, porta);
                if (!socket.Connect())
                    throw new ErroreProtocollo(TypeError.NotConnected);
            }
            catch (SocketException ex)
            {
                throw new ErroreProtocollo(DaSocket(ex, true), ex);
            }
        }

        void ConnettiCloud()
        {
            byte[] req = new byte[42];
            Encoding.ASCII.GetBytes("REQ:").CopyTo(req, 0);
            string[] parti = uid.Split('.');
            byte v = 0;
            if (parti.Length != 12 || !Array.TrueForAll(parti, p => byte.TryParse(p, out v)))
                throw new ErroreProtocollo(TypeError.ParameterError);
            for (int i = 0; i < 12; i++)
                req[4 + i] = byte.Parse(parti[i]);
            for (int i = 0; i < password.Length && i < 26; i++)
                req[16 + i] = (byte)password[i];

            TypeError nak = TypeError.ConnectionNakSystemNotFound;
            foreach (string relay in Properties.Settings.Default.CloudRelayHosts.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                socket.ForceDisconnect();
                ricevuti = new byte[0];
                ApriSocket(relay.Trim(), Properties.Settings.Default.CloudRelayPort);
                socket.Send(req);
                byte stato = LeggiByte(1, false)[0];
                if (stato == 0)
                    return;
                if (stato > NAK_RELAY.Length)
                    throw new ErroreProtocollo(TypeError.GenericException);
                nak = NAK_RELAY[stato - 1];
                if (stato > 2)
                    break;
            }
            throw new ErroreProtocollo(nak);
        }

        void Login()
        {
            byte cmd;
            byte[] data;
            chiave = new byte[4];
            try
            {
                LeggiFrame(false, out cmd, out data, true);
            }
            catch (ErroreProtocollo ex) when (ex.Errore == TypeError.TimeoutData || ex.Errore == TypeError.NotConnected)
            {
                throw new ErroreProtocollo(TypeError.KeyNotReceived, ex);
            }
            if (cmd != CMD_SESSIONE || data.Length != 4)
                throw new ErroreProtocollo(TypeError.KeyError);
            chiave = data;
            byte[] codice = new byte[8];
            Encoding.ASCII.GetBytes(code.Length > 8 ? code.Substring(0, 8) : code).CopyTo(codice, 0);
            for (int i = 0; i < codice.Length; i++)
                codice[i] ^= chiave[i % 4];
            byte[] identita = Transazione(CMD_SESSIONE, codice);
            Verifica(temp.ReadOkResponse(identita));
            head.ReadOkResponse(identita);
            sessione = true;
        }

        /// <summary>Sends a frame and returns the reply's payload; a warning counts as an error here.</summary>
        protected byte[] Transazione(byte cmd, byte[] data)
        {
            byte stato;
            byte[] r = Transazione(cmd, data, out stato);
            if (stato == STATO_AVVISO)
                throw new ErroreProtocollo(TypeError.NotAllowed);
            return r;
        }

        /// <summary>As Transazione, for a reply of at least min bytes.</summary>
        protected byte[] Richiedi(byte cmd, byte[] data, int min)
        {
            byte[] r = Transazione(cmd, data);
            if (r.Length < min)
                throw new ErroreProtocollo(TypeError.CommandError);
            return r;
        }

        /// <summary>Sends a frame and reads the reply; an error status throws, OK or warning comes back in stato.</summary>
        protected byte[] Transazione(byte cmd, byte[] data, out byte stato, bool lungo = false)
        {
            byte[] r;
            int invii = 0;
            do
            {
                InviaFrame(cmd, data);
                byte rcmd;
                LeggiFrame(lungo, out rcmd, out r, false);
                if (rcmd != cmd)
                    throw new ErroreProtocollo(TypeError.ResponseNotExpected);
                if (r.Length == 0)
                    throw new ErroreProtocollo(TypeError.CommandError);
                stato = r[0];
            }
            while (stato == STATO_RIPETI && ++invii < TENTATIVI);
            if (stato > STATO_AVVISO)
                throw new ErroreProtocollo(stato - 2 < STATI_ERRORE.Length ? STATI_ERRORE[stato - 2] : TypeError.CommandError);
            return Parte(r, 1, r.Length - 1);
        }

        void InviaFrame(byte cmd, byte[] data)
        {
            int len = 1 + data.Length;
            byte[] f = new byte[len + 3];
            f[0] = (byte)(len >> 8);
            f[1] = (byte)len;
            f[2] = cmd;
            data.CopyTo(f, 3);
            f[f.Length - 1] = Check(f, f.Length - 1, chiave);
            if (!socket.Send(f))
                throw new ErroreProtocollo(TypeError.NotConnected);
        }

        /// <summary>Reads one frame; the key frame's check uses the key it carries.</summary>
        void LeggiFrame(bool lungo, out byte cmd, out byte[] data, bool frameChiave)
        {
            byte[] h = LeggiByte(2, lungo);
            int len = (h[0] << 8) | h[1];
            if (len == 0)
                throw new ErroreProtocollo(TypeError.CommandError);
            byte[] resto = LeggiByte(len + 1, lungo);
            byte[] f = new byte[len + 3];
            h.CopyTo(f, 0);
            resto.CopyTo(f, 2);
            cmd = f[2];
            data = Parte(f, 3, len - 1);
            byte[] k = frameChiave && data.Length == 4 ? data : chiave;
            if (Check(f, f.Length - 1, k) != f[f.Length - 1])
                throw new ErroreProtocollo(TypeError.KeyError);
        }

        /// <summary>Collects n bytes; SocketTCP.Read hands back at most 1024 bytes a call.</summary>
        byte[] LeggiByte(int n, bool lungo)
        {
            while (ricevuti.Length < n)
            {
                byte[] r;
                try
                {
                    r = socket.Read(lungo);
                }
                catch (SocketException ex)
                {
                    throw new ErroreProtocollo(DaSocket(ex, false), ex);
                }
                if (r == null || r.Length == 0)
                    throw new ErroreProtocollo(TypeError.NotConnected);
                byte[] tutti = new byte[ricevuti.Length + r.Length];
                ricevuti.CopyTo(tutti, 0);
                r.CopyTo(tutti, ricevuti.Length);
                ricevuti = tutti;
            }
            byte[] res = Parte(ricevuti, 0, n);
            ricevuti = Parte(ricevuti, n, ricevuti.Length - n);
            return res;
        }

        static byte Check(byte[] f, int n, byte[] chiave)
        {
            byte c = 0;
            for (int i = 0; i < n; i++)
                c ^= f[i];
            foreach (byte k in chiave)
                c ^= k;
            return c;
        }

        protected static void Verifica(ReturnRead esito)
        {
            if (esito != ReturnRead.READ_OK)
                throw new ErroreProtocollo(TypeError.CommandError);
        }

        static TypeError DaSocket(SocketException ex, bool connessione)
        {
            if (ex.SocketErrorCode == SocketError.TimedOut)
                return connessione ? TypeError.TimeoutConnection : TypeError.TimeoutData;
            TypeError t;
            if (Enum.TryParse(ex.SocketErrorCode.ToString(), out t))
                return t;
            return TypeError.SocketGenericException;
        }

        /// <summary>A failure of the link, with the TypeError that ErrorEvent reports.</summary>
        protected class ErroreProtocollo : Exception
        {
            public readonly TypeError Errore;

            public ErroreProtocollo(TypeError errore, Exception inner = null) : base(errore.ToString(), inner)
            {
                Errore = errore;
            }
        }

        #endregion
    }
}
