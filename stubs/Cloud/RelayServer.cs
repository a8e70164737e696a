// Stand-in for one cloud relay: the TCP listener on port 1007 that answers the 42-byte "REQ:"
// reachability check of RallaDex's ClsCloudRequest with one status byte. It knows the panels
// connected to it now: 0 ACK, 2 system not found here, 6 wrong password, or the panel's own
// state (4 busy, 5 asleep).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CloudStub
{
    public sealed class RelayServer : IDisposable
    {
        public const int PORT = 1007;

        public class Pannello { public string UID; public string CheckPassword; public byte Stato; }

        public readonly List<Pannello> Connessi = new List<Pannello>();

        private readonly TcpListener listener;

        public RelayServer(IPAddress address)
        {
            listener = new TcpListener(address, PORT);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Task.Run(Ascolta);
        }

        private async Task Ascolta()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                using (client)
                {
                    try
                    {
                        NetworkStream s = client.GetStream();
                        byte[] req = new byte[42];
                        int letti = 0;
                        while (letti < 42)
                        {
                            int n = await s.ReadAsync(req, letti, 42 - letti);
                            if (n == 0) break;
                            letti += n;
                        }
                        if (letti == 42 && req[0] == 'R' && req[1] == 'E' && req[2] == 'Q' && req[3] == ':')
                            await s.WriteAsync(new[] { Stato(req) }, 0, 1);
                    }
                    catch (Exception) { }
                }
            }
        }

        private byte Stato(byte[] req)
        {
            lock (Connessi)
            {
                foreach (Pannello p in Connessi)
                {
                    byte[] atteso = new byte[42];
                    string[] parti = p.UID.Split('.');
                    for (int i = 0; i < parti.Length; i++)
                        atteso[i + 4] = byte.Parse(parti[i]);
                    if (!req.Skip(4).Take(12).SequenceEqual(atteso.Skip(4).Take(12)))
                        continue;
                    for (int i = 0; i < p.CheckPassword.Length; i++)
                        atteso[i + 16] = (byte)p.CheckPassword[i];
                    return req.Skip(16).SequenceEqual(atteso.Skip(16)) ? p.Stato : (byte)6;
                }
                return 2;
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
